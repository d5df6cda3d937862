/*
 * Pairs a string key with an untyped value.
 */
namespace ValsaLia.ORM
{
    public class SimpleKeyValue
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }
}
