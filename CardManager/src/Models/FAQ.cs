/*
 * One FAQ entry read through the DataContract names "question" and "answer"; the expanded flag has
 * no DataMember, so it stays local UI state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CardManager.Models
{
    [Preserve(AllMembers = true), DataContract]
    public class FAQ
    {
        [DataMember(Name = "question")]
        public string Question { get; set; }
        [DataMember(Name = "answer")]
        public List<string> Answer { get; set; }
        public bool IsQuestionExpanded { get; set; }
    }
}
