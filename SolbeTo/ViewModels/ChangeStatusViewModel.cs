/*
 * Holds an integer status code with a name and turns the code into localized display text from the
 * resource class, falling back to the default object text for codes outside 0 to 3.
 */
using SolbeTo.Properties;

namespace SolbeTo.ViewModels
{
    public class ChangeStatusViewModel
    {
        public const int Ready = 0;
        public const int Processed = 1;
        public const int PartialSubmissions = 2;
        public const int Processing = 3;
   
        public int Status { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            switch (Status)
            {
                case Ready:
                    return Resources.Ready;
                case Processed:
                    return Resources.Processed;
                case PartialSubmissions:
                    return Resources.PartialSubmissions;
                case Processing:
                    return Resources.Processing;
                // Any other Status, such as -1 or 4, yields the type's full name from
                // object.ToString.
                default:
                    return base.ToString();
            }
        }
    }
}
