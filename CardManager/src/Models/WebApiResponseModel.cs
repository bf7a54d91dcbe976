/*
 * Generic result wrapper: success flag, typed response, and any captured exception.
 */
using System;

namespace CardManager.Models
{
    public class WebApiResponseModel<T>
    {
        public bool Success { get; set; }
        public T Response { get; set; }
        public Exception Error { get; set; }
    }
}
