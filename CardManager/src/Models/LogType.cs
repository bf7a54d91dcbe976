/*
 * Log severities numbered from 1, so zero matches no named value.
 */
namespace CardManager.Models
{
    public enum LogType
    {
        Warning = 1,
        Error = 2,
        Information = 3
    }
}
