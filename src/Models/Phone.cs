using Act.Framework.Phones;

namespace act.web.api.Models
{
    /// <summary>
    /// Pairs a phone number with the descriptor of its field.
    /// </summary>
    public class Phone
    {
        public PhoneNumberFieldDescriptor Descriptor { get; set; }
        public PhoneNumber Number { get; set; }

        public Phone(PhoneNumberFieldDescriptor descriptor, PhoneNumber number)
        {
            Descriptor = descriptor;
            Number = number;
        }
    }
}
