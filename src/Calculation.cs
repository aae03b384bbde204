/*
 * Static helpers for percentages, date comparison, conversion between DateTime and the server's
 * text layout, version checks, query strings, MD5 hashing, size labels, hex colours and clamping.
 * Most methods stand alone, but the day, month and year checks build on each other. GetDayPass
 * combines SecondsBetweenTwoDateTime with IsDayPass, and the string overload of GetDayOfWeekByTime
 * parses through ServerTimeToDateTime.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;

public class Calculation
{
    public static string TIME_FORMAT
    {
        // The invariant culture's universal sortable pattern puts a space between date and time
        // and has no milliseconds, so it differs from the layout the server methods below use.
        get { return CultureInfo.InvariantCulture.DateTimeFormat.UniversalSortableDateTimePattern; }
    }

    /// <summary>
    /// 百分比計算，有誤差可檢查成功與失敗數值
    /// </summary>
    /// <param name="number"></param>
    /// <param name="total"></param>
    /// <returns></returns>
    public static float GetAveragePercent(float number, float total)
    {
        // A zero total gives NaN or infinity, both reported as 0, and results above 100 are
        // capped: 3 of 4 gives 75 and 5 of 4 gives 100. Negative results pass through.
        float percent = (number / total) * 100;
        if (float.IsNaN(percent) || float.IsInfinity(percent))
        {
            return 0;
        }
        else if (percent > 100)
        {
            return 100;
        }
        else
        {
            return percent;
        }
    }

    /// <summary>
    /// 計算年差
    /// </summary>
    /// <param name="dt1">新的時間</param>
    /// <param name="dt2">舊的時間</param>
    /// <returns></returns>
    public static bool IsYearPass(DateTime dt1, DateTime dt2)
    {
        // True only when dt1 lies in an earlier calendar year than dt2; months, days and times are
        // ignored.
        if (dt1.Year < dt2.Year)
            return true;

        return false;
    }

    /// <summary>
    /// 計算月差
    /// </summary>
    /// <param name="dt1">新的時間</param>
    /// <param name="dt2">舊的時間</param>
    /// <returns></returns>
    public static bool IsMonthPass(DateTime dt1, DateTime dt2)
    {
        // True when dt1's month is earlier and its year is not later, or its year is earlier:
        // month 3 against month 5 of the same year gives true, and month 5 of the next year
        // against month 3 gives false.
        if (dt1.Month < dt2.Month && dt1.Year <= dt2.Year)
            return true;
        else if (IsYearPass(dt1, dt2))
            return true;
        return false;
    }

    /// <summary>
    /// 計算天差
    /// </summary>
    /// <param name="dt1">新的時間</param>
    /// <param name="dt2">舊的時間</param>
    /// <returns></returns>
    public static bool IsDayPass(DateTime dt1, DateTime dt2)
    {
        // The day of month is compared while only the months are checked, and then the check falls
        // back to IsMonthPass. Time of day never counts, so 23:00 on day 1 against 01:00 on day 2
        // gives true.
        if (dt1.Day < dt2.Day && dt1.Month <= dt2.Month)
            return true;
        else if (IsMonthPass(dt1, dt2))
            return true;
        return false;
    }

    /// <summary>
    /// 計算是否超過24小時
    /// </summary>
    /// <param name="dt1">最後時間</param>
    /// <param name="dt2">目前時間</param>
    /// <returns></returns>
    public static bool Is24HoursPass(DateTime dt1, DateTime dt2)
    {
        // The span is dt2 minus dt1 with its sign, so an earlier dt2 never passes, and exactly 24
        // hours counts as passed.
        TimeSpan _diff = dt2 - dt1;

        if (_diff.TotalHours >= 24)
            return true;

        return false;
    }

    public static bool IsServerTimePass(DateTime dt1, DateTime dt2)
    {
        TimeSpan _diff = dt2 - dt1;

        // True only when dt2 is strictly later than dt1; equal times give false.
        if (_diff.TotalSeconds > 0)
            return true;

        return false;
    }

    public static TimeSpan GetServerTimePass(DateTime dt1, DateTime dt2)
    {
        TimeSpan _diff = dt2 - dt1;

        return _diff;
    }

    public static int GetDayPass(DateTime dt1, DateTime dt2)
    {
        // The absolute count of seconds, so the order of the two times doesn't matter here.
        int seconds = SecondsBetweenTwoDateTime(dt1, dt2);

        int dayInSeconds = 24 * 60 * 60;
        int dayPass = 0;
        DateTime conversionDateTime = dt2;

        // Spans over one day take their whole days off dt2 first, and IsDayPass then adds one if
        // the rest still crosses a date. Example: 10:00 on day 1 to 12:00 on day 3 is 180000
        // seconds, so 2 days are taken and dt2 moves to 12:00 on day 1; there is no date change,
        // so the result is 2. 23:00 to 01:00 the next day skips this block and gives 1.
        if (seconds > dayInSeconds)
        {
            dayPass = seconds / dayInSeconds;
            conversionDateTime = dt2.AddDays(-dayPass);
            seconds = SecondsBetweenTwoDateTime(dt1, conversionDateTime);
        }

        if (IsDayPass(dt1, conversionDateTime))
        {
            dayPass++;
        }

        return dayPass;
    }

    public static int GetYearPass(DateTime dt1, DateTime dt2)
    {
        // The span dt1 minus dt2 is added to the first day of year 1, and the year is read back:
        // 762 days lands in year 3, which gives 2. dt1 must not be earlier than dt2, because a
        // negative span would reach before year 1 and throw.
        DateTime timestampDateTime = new DateTime(1, 1, 1);
        TimeSpan _diff = dt1 - dt2;

        return (timestampDateTime + _diff).Year - 1;
    }

    public static DayOfWeek GetDayOfWeekByTime(string serverTime)
    {
        // An unparsable string yields DateTime.MinValue, which is a Monday.
        DateTime dt = ServerTimeToDateTime(serverTime);
        return GetDayOfWeekByTime(dt);
    }

    public static DayOfWeek GetDayOfWeekByTime(DateTime dateTime)
    {
        //1－5 ： DayOfWeek.Moday,DayOfWeek.Thuesday
        //6－7 ： DayOfWeek.Staturday,DayOfWeek.Sunday
        return dateTime.DayOfWeek;
    }

    public static int SecondsBetweenTwoDateTime(DateTime dt1, DateTime dt2)
    {
        TimeSpan _diff = dt2 - dt1;
        // Fractional seconds are dropped before the sign is removed.
        int intdiff = (int)_diff.TotalSeconds;

        return Mathf.Abs(intdiff);
    }

    /// <summary>
    /// 取得今天日期
    /// </summary>
    /// <returns></returns>
    public static string GetTodayString()
    {
        return DateTime.Today.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// 取得西元今年年份
    /// </summary>
    /// <returns></returns>
    public static int GetTodayYear()
    {
        return DateTime.Today.Year;
    }

    /// <summary>
    /// 取得今天時間，相容iso格式
    /// </summary>
    /// <returns>Today datetime</returns>
    public static string GetTodayISOString()
    {
        // Returns the current UTC time to the millisecond with a literal T and Z, the layout that
        // ServerTimeToDateTime parses.
        return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    }

    public static string GetTodayISOString(int hour)
    {
        // Shifts UTC now by the given hours, with negative values going back, and still ends the
        // string in Z.
        DateTime dateTime = DateTime.UtcNow.AddHours(hour);
        return dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    }

    /// <summary>
    /// UTC轉日期時間格式
    /// </summary>
    /// <param name="_dateTime">UTC時間</param>
    /// <returns>符合parse時間</returns>
    public static DateTime ServerTimeToDateTime(string _dateTime)
    {
        const string serverFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

        // An empty string only logs an error, and the parse still runs. Any text that doesn't
        // match returns DateTime.MinValue instead of throwing, while a null string throws at
        // Equals.
        if (_dateTime.Equals(string.Empty))
            Debug.LogError("[Calculation] - ServerTimeToDateTime \"_dateTime\" is \"NULL\"");

        DateTime dt;
        DateTime.TryParseExact(_dateTime, serverFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces, out dt);

        return dt;
    }

    /// <summary>
    /// 取得新版本更新與否
    /// </summary>
    /// <param name="version">版本號</param>
    /// <returns>是否須更新,true=須更新</returns>
    public static bool checkVersionUpdate(string version)
    {
        string[] versions = version.Split(new char[] { '.' });

        // Anything other than exactly three dot-separated parts throws, and a part that isn't a
        // whole number is read as 0.
        if (versions.Length != 3)
        {
            throw new Exception("version format error!!");
        }

        Debug.Log("current app version:" + BuildSettings.APP_VERSION + "\nlatest app version:" + version);

        int majorVersion;
        int.TryParse(versions[0], out majorVersion);

        int minorVersion;
        int.TryParse(versions[1], out minorVersion);

        int patchVersion;
        int.TryParse(versions[2], out patchVersion);

        // The parts are compared as major, minor and then patch, stopping at the first one that
        // differs. With a build of 1.2.3, "1.3.0" and "2.0.0" would give true, and "1.2.3" and
        // "0.9.9" would give false.
        if (majorVersion != BuildSettings.MAJOR_VERSION)
            return majorVersion > BuildSettings.MAJOR_VERSION;

        if (minorVersion != BuildSettings.MINOR_VERSION)
            return minorVersion > BuildSettings.MINOR_VERSION;

        if (patchVersion > BuildSettings.PATCH_VERSION)
            return true;

        return false;
    }

    /// <summary>
    /// UTC標準時間格式化
    /// </summary>
    /// <param name="_dateTime">本機時間</param>
    /// <returns>UTC標準時間</returns>
    public static string DateTimeToServerTime(DateTime _dateTime)
    {
        string result;

        try
        {
            // Moves the value back eight hours, so 05:00 becomes 21:00 of the day before. Near
            // DateTime.MinValue this throws, the error is logged, and the unshifted value is
            // formatted instead.
            _dateTime = _dateTime.AddHours(-8);
        }
        catch (ArgumentOutOfRangeException e)
        {
            Debug.LogErrorFormat("DateTimeToServerTime Error! {0} can't convert. Message: {1}", _dateTime, e);
        }

        result = _dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        return result;
    }

    public static DateTime StringToDataTime(string year, string month, string day)
    {
        // int.Parse throws on non-numeric text, and the constructor throws on an impossible date
        // such as month 13.
        return new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
    }

    public static string SerializeDictionaryToString(Dictionary<string, object> data, bool restful = false)
    {
        // Builds an &-joined string in the dictionary's enumeration order. Strings, ints, doubles
        // and floats go out unescaped as key=value, the two list types follow the restful flag,
        // and other types are skipped. A null value throws at GetType. Example: id=5 with tags a
        // and b gives id=5&tags[]=a&tags[]=b when restful is false.
        List<string> stringList = new List<string>();

        foreach (KeyValuePair<string, object> item in data)
        {
            Type type = item.Value.GetType();
            if (type == typeof(string) || type == typeof(int) || type == typeof(double) || type == typeof(float))
            {
                stringList.Add(item.Key + "=" + item.Value);
            }

            if (type == typeof(List<string>) || type == typeof(List<int>))
            {
                //if this is for restful api
                //Like: requset parameter would be "xx=[a,b,c]"
                if (restful)
                {
                    if (type == typeof(List<string>))
                    {
                        //xx=["a","b","c"] should be xx=%5B%22a%22%2C%22b%22%2C%22c%22%5D"
                        var values = (List<string>)item.Value;

                        stringList.Add(item.Key + "=" + WWW.EscapeURL("[\"" + string.Join("\",\"", values.ToArray()) + "\"]"));
                    }

                    if (type == typeof(List<int>))
                    {
                        var values = (List<int>)item.Value;

                        List<string> strValues = new List<string>();
                        foreach (var intval in values)
                            strValues.Add(intval.ToString());

                        // Int lists are written without escaping, for example ids=[1,2].
                        stringList.Add(item.Key + "=[" + string.Join(",", strValues.ToArray()) + "]");
                    }
                }
                else
                {
                    //this is for common usage , using xx[]=1&xx[]=2
                    //list string
                    if (type == typeof(List<string>))
                    {
                        var values = (List<string>)item.Value;

                        foreach (var val in values)
                        {
                            stringList.Add(item.Key + "[]=" + val);
                        }
                    }

                    //list int
                    if (type == typeof(List<int>))
                    {
                        var values = (List<int>)item.Value;

                        foreach (var val in values)
                        {
                            stringList.Add(item.Key + "[]=" + val);
                        }
                    }
                }
            }
        }

        return string.Join("&", stringList.ToArray());
    }

    public static string Md5Sum(string strToEncrypt)
    {
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        string hashString = string.Empty;

        // Each of the 16 hash bytes becomes two lowercase hex digits, with a leading zero below
        // 0x10, which gives 32 characters.
        for (int i = 0; i < hashBytes.Length; i++)
        {
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }

        return hashString.PadLeft(32, '0');
    }

    public static string SizeSuffix(float value, int decimalPlaces = 1)
    {
        string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
        // A negative value reuses the positive path with a minus sign, and zero always reads 0.0 B
        // whatever decimalPlaces is.
        if (value < 0) { return "-" + SizeSuffix(-value, decimalPlaces); }
        if (value == 0) { return "0.0 B"; }

        // i is the truncated power of 1024 and num is the value in that unit, moved up one unit if
        // rounding would show 1000 or more. 1536 gives 1.5 KB, while 1023990 gives 999.99, which
        // rounds to 1000.0 and so becomes 1.0 MB.
        int i = (int)Math.Log(value, 1024);
        decimal num = (decimal)value / (1L << (i * 10));
        if (Math.Round(num, decimalPlaces) >= 1000)
        {
            i += 1;
            num /= 1024;
        }

        return string.Format("{0:n" + decimalPlaces + "} {1}", num, SizeSuffixes[i]);
    }

    /// <summary>
    /// 轉換十六進制字串成color
    /// </summary>
    /// <param name="hex">ex: #ffffff</param>
    /// <returns>Color</returns>
    public static Color HexToColor(string hex)
    {
        // After 0x and # are removed, the first six hex digits give red, green and blue. Alpha is
        // read only when exactly eight digits remain and is 255 otherwise, so #FF8000 gives 255,
        // 128, 0, 255. Fewer than six digits throw.
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");
        byte a = 255, r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber), g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        if (hex.Length == 8)
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, a);
    }

    public static int[] ByteArrayToIntArray(byte[] byteArray)
    {
        int[] intArray = byteArray.Select(b => (int)b).ToArray();

        return intArray;
    }

    public static byte[] IntArrayToByteArray(int[] intArray)
    {
        // Each int keeps only its low 8 bits in an unchecked context, so 256 becomes 0 and -1
        // becomes 255.
        byte[] byteArray = intArray.Select(i => (byte)i).ToArray();

        return byteArray;
    }

    /// <summary>
    /// 限製int最大最小值
    /// </summary>
    /// <param name="value"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static int Clamp(int value, int min, int max)
    {
        // Max is applied last, so when min exceeds max the result is max: Clamp(5, 10, 3) gives 3.
        return (Mathf.Min(Mathf.Max(value, min), max));
    }

    /// <summary>
    ///限製float最大最小值
    /// </summary>
    /// <param name="value"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static float Clamp(float value, float min, float max)
    {
        return Mathf.Min(Mathf.Max(value, min), max);
    }

    /// <summary>
    /// 限製3D止最大最小值
    /// </summary>
    /// <param name="value"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
    {
        // Each axis is clamped on its own with the float overload, and value is a copy, so the
        // caller's vector is unchanged.
        value.x = Clamp(value.x, min.x, max.x);
        value.y = Clamp(value.y, min.y, max.y);
        value.z = Clamp(value.z, min.z, max.z);
        return value;
    }

    /// <summary>
    /// 限製2D止最大最小值
    /// </summary>
    /// <param name="value"></param>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
    {
        value.x = Clamp(value.x, min.x, max.x);
        value.y = Clamp(value.y, min.y, max.y);
        return value;
    }

    private static void Log(string msg)
    {
        // Tags each message with the class name.
        Debug.LogFormat("[Calculation] {0}", msg);
    }

    private static void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[Calculation] {0}", msg);
    }

    private static void LogError(string msg)
    {
        Debug.LogErrorFormat("[Calculation] {0}", msg);
    }
}
