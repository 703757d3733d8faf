/*
 * Holds one config entry as group, key, string value, hash and modification time, with helpers
 * that turn the value into numbers or JSON-typed objects.
 */
using System;
using System.Globalization;

namespace Meltalix.ConfigClient
{
    public class ConfigEntity
    {
        public string Group { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Sent back to the server in each check request so it can report which entries changed.
        /// </summary>
        public string ValueHash { get; set; }

        public DateTime Modified { get; set; }

        /// <summary>
        /// TryParse leaves v at 0 on failure, so a null or non-numeric value gives 0; the long
        /// version does the same.
        /// </summary>
        public int GetValueInt()
        {
            int v = 0;
            Int32.TryParse(this.Value, out v);
            return v;
        }

        public long GetValueLong()
        {
            long v = 0;
            Int64.TryParse(this.Value, out v);
            return v;
        }

        public double GetValueDouble()
        {
            double v = 0;
            // Values are written with a dot, whatever the culture of this machine.
            Double.TryParse(this.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
            return v;
        }

        public void SetValue(object d)
        {
            this.Value =SerializationService.SerializationToJson(d);
        }

        public T ParseValue<T>()
        {
            return SerializationService.DeserializeJsonTo<T>(this.Value);
        }


        /// <summary>
        /// Renders the entry as JSON, which is what the debug log of changed entries prints.
        /// </summary>
        public override string ToString()
        {
            return SerializationService.SerializationToJson(this);
        }

    }
}
