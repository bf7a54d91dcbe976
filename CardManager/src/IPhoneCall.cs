/*
 * Places a phone call to the given number.
 */
namespace CardManager
{
    public interface IPhoneCall
    {
        void PlaceCall(string phoneNumber);
    }
}
