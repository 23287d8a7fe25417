/*
 * A Json.NET converter that writes doubles as JSON strings rounded to a fixed number of decimals,
 * with trailing zeros and any bare point trimmed, and reads them back as doubles from either
 * strings or plain numbers using the invariant culture. Digits sets the precision; the subclasses
 * at the end override its getter with constants 0 to 5, giving parameterless converter types with
 * a fixed precision.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace RainData
{
    /// <summary>
    /// Json处理double时保留小数位数
    /// </summary>
    public class JsonCustomDoubleConvert : CustomCreationConverter<double>
    {
        /// <summary>
        /// 保留小数位数
        /// </summary>
        public virtual int Digits { get; private set; }

        /// <summary>
        /// 默认保留三位小数
        /// </summary>
        public JsonCustomDoubleConvert()
        {
            // Three decimals when no count is given.
            Digits = 3;
        }

        /// <summary>
        /// 自定义保留小数位数
        /// </summary>
        /// <param name="digits"></param>
        public JsonCustomDoubleConvert(int digits)
        {
            Digits = digits;
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override double Create(Type objectType)
        {
            return default(double);
        }

        /// <summary>
        /// Reads the written string, or a plain number, back as a double.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token gives null; anything else, such as "2.5" or 2.5, is converted with the
            // invariant culture, so a comma decimal separator is not accepted.
            return reader.Value == null ? null : (object)Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            //格式化数据
            string output = ((double)value).ToString("F" + Digits.ToString(), CultureInfo.InvariantCulture);
            // The check keeps integral text intact: with Digits 3, 2.5 gives "2.500" and then
            // "2.5", and 1.0 gives "1.000" and then "1"; with Digits 0, 10 gives "10", which has
            // no point and so keeps its zero.
            if (output.IndexOf('.') >= 0)
            {
                output = output.TrimEnd('0');
                output = output.TrimEnd('.');
            }

            // The value is written as a JSON string, not as a number token.
            writer.WriteValue(output);
        }
    }

    public class JsonCustomDoubleWith0DigitsConvert : JsonCustomDoubleConvert
    {
        /// <summary>
        /// Because the getter is overridden, the value set by the base constructor is never
        /// returned in these types.
        /// </summary>
        public override int Digits { get { return 0; } }
    }

    public class JsonCustomDoubleWith1DigitsConvert : JsonCustomDoubleConvert
    {
        public override int Digits { get { return 1; } }
    }

    public class JsonCustomDoubleWith2DigitsConvert : JsonCustomDoubleConvert
    {
        public override int Digits { get { return 2; } }
    }

    public class JsonCustomDoubleWith3DigitsConvert : JsonCustomDoubleConvert
    {
        public override int Digits { get { return 3; } }
    }

    public class JsonCustomDoubleWith4DigitsConvert : JsonCustomDoubleConvert
    {
        public override int Digits { get { return 4; } }
    }

    public class JsonCustomDoubleWith5DigitsConvert : JsonCustomDoubleConvert
    {
        public override int Digits { get { return 5; } }
    }
}
