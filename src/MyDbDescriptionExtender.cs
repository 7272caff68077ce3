using System.Text;

namespace TormeNia.Main
{
    // Extend the list desription
    // interface function to get description
    public interface MyDbDescriptionExtender
    {
        /// <summary>
        /// Implementations append their extra description output to scriptSB.
        /// </summary>
        void descriptionExtender(int rowID, int wordIndex, int wordNumber, string wordStr, StringBuilder scriptSB);
    }
}
