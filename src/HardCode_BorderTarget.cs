/*
 * Holds two lists of strings, border and borderless, with no behaviour.
 */
using System;
using System.Collections.Generic;

public class HardCode_BorderTarget
{
    public List<String> border;
    public List<String> borderless;
}
