/*
 * Reports whether a string is null, empty or only whitespace; true means the value is missing.
 */
namespace GenClassLibrary
{
    public class ValidateData
    {
        public bool validateEmptyString(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
