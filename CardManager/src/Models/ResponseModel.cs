/*
 * Untyped result holder: success flag, message text, and content as object.
 */
namespace CardManager.Models
{
    public class ResponseModel
    {
        public bool Success { get; set; }
        public string ResultMessage { get; set; }
        public object Content { get; set; }
    }
}
