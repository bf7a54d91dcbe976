/*
 * The constructor starts AccountList as an empty list, so a fresh instance never holds null there.
 */
using System.Collections.Generic;

namespace CardManager.Models
{
    public class InitialLoadModel
    {
        public InitialLoadModel() 
        {
            AccountList = new List<CardModel>();
        }
        public List<CardModel> AccountList { get; set; }
    }
}
