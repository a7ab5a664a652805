/*
 * Helpers that pick a random integer and build gold-amount text. formatLongNumber cuts trailing
 * digits into a K or M unit, then hands the remaining digits to formatAddDou, which inserts
 * thousands commas.
 */
using System;
using UnityEngine;

public static class NumberUtil
{

    /// <summary>
    /// 在min和max之间选取一个随机数
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static int randomInt(int min,int max)
    {
        // Unity's integer Range excludes max, so randomInt(1, 4) yields 1, 2 or 3.
        return UnityEngine.Random.Range(min, max);
    }
    /// <summary>
    /// 对金币数的显示进行处理，这个方法仅用于老虎机上
    /// </summary>
    public static string formatLongNumber(string longnumber,int lenghLimit = 0)
    {
        string str = string.Empty;
        // Works on digit count: "1234567890" (10 chars) drops six digits and gives "1,234M",
        // "1234567" drops three and gives "1,234K", and six or fewer digits are only
        // comma-formatted.
        if (longnumber.Length > 9)
        {
            str = formatAddDou(longnumber.Substring(0, longnumber.Length - 6));
            str += "M";
        }
        else if (longnumber.Length > 6)
        {
            str = formatAddDou(longnumber.Substring(0, longnumber.Length - 3));
            str += "K";
        }
        else
        {
            str += formatAddDou(longnumber);
        }
        // Limits below 3 are ignored; when the text is too long it is rebuilt from the original
        // digits minus three with K, e.g. "12345" with limit 4 goes from "12,345" to "12K".
        if (lenghLimit >= 3)
        {
            if (str.Length > lenghLimit)
            {
                longnumber = longnumber.Substring(0, longnumber.Length - 3);
                str = formatAddDou(longnumber) + "K";
            }
            if (str.Length > lenghLimit && longnumber.Length > 3)
            {
                longnumber = longnumber.Substring(0, longnumber.Length - 3);
                str = formatAddDou(longnumber) + "M";
            }
        }
        return str;
    }
    /// <summary>
    /// 添加千位分隔符
    /// </summary>
    /// <param name="num"></param>
    public static string formatAddDou(string num)
    {
        string str = string.Empty;
        string sign = string.Empty;
        // num must be non-empty, since Substring(0, 1) throws on "".
        if (num.Substring(0, 1) == "-")
        {
            sign = "-";
            num = num.Substring(1);
        }
        char[] nums = num.ToCharArray();
        int n = 0;
        // Digits are walked right to left, and a comma goes before every third digit except the
        // leading one, so "1234567" becomes "1,234,567" and "-1234" becomes "-1,234".
        for (int i = nums.Length - 1; i >= 0; i--)
        {
            str = nums[i] + str;
            if (n % 3 == 2 && n != nums.Length - 1)
            {
                str = "," + str;
            }
            n++;
        }
        return sign + str;
    }
}
