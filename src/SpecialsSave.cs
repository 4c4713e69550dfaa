/*
 * Records which specials' "new" tags have been shown, as a list of keys. The controller checks for
 * a key by linear search.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

public class SpecialsSave : BaseSave<SpecialsSave, SpecialsSave.Controller>
{
    public List<string> specialsNewTag = new List<string>();

    public new class Controller : BaseController
    {
        public bool IsNewTagDisplayed(string key)
        {
            return ExistsInList(key);
        }

        public void AddNewTagDisplayedInfo(string key)
        {
            // Adds a key only if it is absent, so each key appears at most once in the list.
            if (!ExistsInList(key))
            {
                _save.specialsNewTag.Add(key);
            }
        }

        private bool ExistsInList(string key)
        {
            bool exists = false;

            foreach(string e in _save.specialsNewTag)
            {
                if (e == key)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }
    };
}
