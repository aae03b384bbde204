/*
 * Data shapes for AR target metadata replies: a wrapper with code, message and either one record
 * or a list, where each record holds names, a recognition image link and an ordered sequence of
 * operations that can nest further operations, plus multiple-choice data. Three string fields (a
 * record's category, an operation's type and a choice medium's type) are turned into enums by
 * properties that return the none member when parsing fails.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BaseARMetadataModel {
    public int code;
    public string msg;
    public ARMetedataModel data;
    public List<ARMetedataModel> datas;

}

public class RecognizeImg {
    public string url;
}

[Serializable]
public class ARMetedataModel {
    public string id;
    public string _id; //DB back version
    public string numId;
    public RecognizeImg recognize;
    public string name_en;
    public string name_cn;
    public string category;
    /// <summary>
    /// Ordered list of steps; MainSceneManager sets its CurrentIndex back to 0 on reset.
    /// </summary>
    public uList<Operations> sequence;

    public enum Type {
        none,world_illustration
    }
    /// <summary>
    /// Enum.Parse is case-sensitive here and also accepts numeric text: "world_illustration" gives
    /// world_illustration, while "World_Illustration" or a null category throws and yields none,
    /// and "1" parses to world_illustration.
    /// </summary>
    public Type Category
    {
        get{
            try {
                Type result = (Type)Enum.Parse (typeof(Type), category);
                return result;
            } catch {
                return Type.none;
            }
        }
    }
}
///
///Note: the order of sequence matters
///so it cannot be decoded from base64 data.
///
[Serializable]
public class Operations {
    /// <summary>
    /// Nested operations, so one step can carry its own sub-sequence.
    /// </summary>
    public uList<Operations> operations;
    public string type;
    public string _type; //DB back version
    public string url; //Used for video/image/audio download.
    public string text;
    public string question; //Media question test, used by UIController as well as Choices class
    public uList<Choices> choices; //Media choices
    public uList<int> correct_idx; //Media Multiple answers correct idx. 

    /// <summary>
    /// Same parse-or-none rule as Category, applied to the type string.
    /// </summary>
    public OperationsType OperationsType {
        get{
            try {
                OperationsType result = (OperationsType)Enum.Parse (typeof(OperationsType), type);
                return result;
            } catch {
                return global::OperationsType.none;
            }
        }
    }
}

[Serializable]
public class Choices {
    public string text;
    public UnityEngine.Sprite spr;
    public string image;
    public Media media;

    public class Media {
        public string type;
        public string url;
        public string name;

        /// <summary>
        /// Parses the medium's type the same way and gives none when parsing fails.
        /// </summary>
        public OperationsType operationsType {
            get {
                try {
                    OperationsType result = (OperationsType)Enum.Parse (typeof(OperationsType), type);
                    return result;
                } catch {
                    return OperationsType.none;
                }
            }
        }
    }
}
