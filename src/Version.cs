/*
 * Holds a three-part dotted version such as 1.4.7 as three ints plus its text. The constructor
 * parses it through ReadVersionArray; if parsing fails, all parts stay -1 and the text stays
 * 0.0.0. Each part setter rebuilds the text from the three ints when its value changes.
 */
using UnityEngine;

public class Version
{
    public readonly static Version DEFUALT = new Version("1.0.0");

    int _max_version = -1;
    int _min_version = -1;
    int _pack_version = -1;
    string _version = "0.0.0";

    public Version(string version)
    {
        int[] temp = ReadVersionArray(version);
        if (temp != null)
        {
            // The input text is kept as given, so 01.2.3 stays 01.2.3 while the parts read 1, 2
            // and 3.
            _version = version;
            _max_version = temp[0];
            _min_version = temp[1];
            _pack_version = temp[2];
        }
    }
    /// <summary>
    /// 赋值版本信息
    /// </summary>
    /// <param name="version"></param>
    public void FillData(Version version)
    {
        this.max_version = version.max_version;
        this.min_version = version.min_version;
        this.pack_version = version.pack_version;
        // Copying the text last overrides the strings the setters rebuilt, so this ends with
        // exactly the source's text.
        this._version = version._version;
    }
    /// <summary>
    /// 检查和当前版本的一致性
    /// </summary>
    /// <param name="version"></param>
    /// <returns></returns>
    public bool ContainAll(Version version)
    {
        // Returns true when any of the three parts differ and false when all three match; the text
        // is not compared.
        if (this._max_version != version._max_version 
            || this._min_version != version._min_version
            || this._pack_version != version._pack_version)
        {
            return true;
        }
        return false;
    }

    public int max_version
    {
        get { return _max_version; }
        set { 
            if(_max_version != value)
            {
                _max_version = value;
                _version = string.Format("{0}.{1}.{2}", _max_version, _min_version, _pack_version);
            }
        }
    }

    public int min_version
    {
        get { return _min_version; }
        set { 
            if (_min_version != value)
            {
                _min_version = value;
                _version = string.Format("{0}.{1}.{2}", _max_version, _min_version, _pack_version);
            }
        }
    }

    public int pack_version
    {
        get { return _pack_version; }
        set { 
            if (_pack_version != value)
            {
                _pack_version = value;
                _version = string.Format("{0}.{1}.{2}", _max_version, _min_version, _pack_version);
            }
        }
    }

    public override string ToString()
    {
        return _version;
    }

    public static int ReadVersion(string text, int index = 2)
    {
        try
        {
            string[] array = text.Split('.');
            // index 2 by default picks the third part, so 1.4.7 gives 7; a missing part, a
            // non-number or null text throws and is caught as -1.
            return int.Parse(array[index]);
        }
        catch
        {
            return -1;
        }
    }

    public static int[] ReadVersionArray(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        try
        {
            string[] array = text.Split('.');
            if (array == null || array.Length != 3)
                return null;
            int[] result = new int[array.Length];
            for(int i=0; i<array.Length; i++)
            {
                result[i] = int.Parse(array[i]);
            }
            return result;
        }
        catch
        {
            return null;
        }
    }
}
