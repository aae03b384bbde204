/*
 * A List with a cursor for stepping through items. CurrentIndex and Current clamp the stored index
 * into 0..Count-1 on each read. MoveNext and MovePrevious shift the index first and then read
 * through that clamp, so stepping past either end returns the last or first item again. CheckNext
 * and CheckPrevious test the raw index and can stop a caller before that.
 */
using System.Collections.Generic;

[System.Serializable]
public class uList<T> : List<T>
{
    int _currentIndex;
    public int CurrentIndex
    {
        get
        {
            // Clamping writes back, so a read after the list shrinks moves the cursor. On an empty
            // list the index goes to -1 and then 0, and indexing with it throws.
            if (_currentIndex > Count - 1)
                _currentIndex = Count - 1;

            if (_currentIndex < 0)
                _currentIndex = 0;

            return _currentIndex;
        }
        set { _currentIndex = value; }
    }

    public void ResetCurrentIndex()
    {
        _currentIndex = 0;
    }

    public bool CheckNext
    {
        get {
            return (_currentIndex + 1) < Count;
        }
    }

    public T MoveNext
    {
        get
        {
            // Increments before clamping: at the last of 3 items, index 2 becomes 3 and clamps
            // back to 2, so the same item comes back.
            _currentIndex++;
            return this[CurrentIndex];
        }
    }

    public bool CheckPrevious
    {
        get
        {
            return (_currentIndex - 1) >= 0;
        }
    }
    public T MovePrevious
    {
        get
        {
            _currentIndex--;
            return this[CurrentIndex];
        }
    }

    /// <summary>
    /// 只給取得當前索引值所指內容
    /// </summary>
    public T Current
    {
        get
        {
            return this[CurrentIndex];
        }
    }
}
