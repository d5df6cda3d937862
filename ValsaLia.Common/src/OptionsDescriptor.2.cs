/*
 * A serializable value/label pair. Value is typed object, so it can hold any value.
 */
using System;

namespace ValsaLia.Common
{
    [Serializable]    
    public class OptionsDescriptor
    {
        public object value { get; set; }
        public string label { get; set; }
    }
}
