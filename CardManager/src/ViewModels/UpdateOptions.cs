/*
 * Describes one menu option: a label, an icon and a single navigation target, either a page Type
 * or an Action. Setting either target clears the other, so at most one is non-null.
 */
using System;

namespace CardManager.ViewModels
{
    public class UpdateOptions
    {
        public string Display { get; set; }

        public string Icon { get; set; }

        Type _navUrl;
        public Type NavUrl
        {
            get { return _navUrl; }
            set
            {
                _navUrl = value;
                _navMethod = null;
            }
        }

        Action _navMethod;
        public Action NavMethod
        {

            get { return _navMethod; }
            set
            {
                _navMethod = value;
                _navUrl = null;
            }
        }
    }
}
