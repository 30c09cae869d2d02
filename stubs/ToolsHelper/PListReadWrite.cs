// Stand-in for the maker's helper library (ToolsHelper.Plist): not the real library.
// Reads XML and binary property lists into .NET values and writes them back, through plist-cil.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    public static class PListReadWrite
    {
        public static object readPlist(string path)
        {
            return ToValue(PropertyListParser.Parse(path));
        }

        public static object readPlist(byte[] data)
        {
            return ToValue(PropertyListParser.Parse(data));
        }

        public static string writeXml(object value)
        {
            return ToNSObject(value).ToXmlPropertyList();
        }

        public static void writeBinary(object value, string path)
        {
            BinaryPropertyListWriter.Write(new FileInfo(path), ToNSObject(value));
        }

        private static object ToValue(NSObject obj)
        {
            if (obj is NSDictionary dict)
                return dict.ToDictionary(p => p.Key, p => ToValue(p.Value));
            if (obj is NSArray array)
                return array.Select(ToValue).ToList();
            if (obj is NSSet set)
                return set.AllObjects().Select(ToValue).ToList();
            if (obj is NSString str)
                return str.Content;
            if (obj is NSDate date)
                return date.Date;
            if (obj is NSData data)
                return data.Bytes;
            if (obj is NSNumber number)
            {
                if (number.isBoolean())
                    return number.ToBool();
                if (number.isInteger())
                {
                    long l = number.ToLong();
                    if (l >= int.MinValue && l <= int.MaxValue)
                        return (int)l;
                    return l;
                }
                return number.ToDouble();
            }
            return null;
        }

        private static NSObject ToNSObject(object value)
        {
            switch (value)
            {
                case null:
                    return new NSString("");
                case NSObject ns:
                    return ns;
                case string s:
                    return new NSString(s);
                case bool b:
                    return new NSNumber(b);
                case byte[] bytes:
                    return new NSData(bytes);
                case DateTime d:
                    return new NSDate(d);
                case int i:
                    return new NSNumber(i);
                case long l:
                    return new NSNumber(l);
                case uint ui:
                    return new NSNumber((long)ui);
                case short sh:
                    return new NSNumber(sh);
                case double db:
                    return new NSNumber(db);
                case float f:
                    return new NSNumber(f);
                case IDictionary map:
                    NSDictionary dict = new NSDictionary();
                    foreach (DictionaryEntry e in map)
                        dict.Add(e.Key.ToString(), ToNSObject(e.Value));
                    return dict;
                case IEnumerable list:
                    NSArray array = new NSArray();
                    foreach (object o in list)
                        array.Add(ToNSObject(o));
                    return array;
                default:
                    return new NSString(value.ToString());
            }
        }
    }
}
