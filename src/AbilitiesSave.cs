/// <summary>
/// Persists the ability names the player owns as dictionary keys with value 1. The controller
/// checks membership and adds names, ignoring duplicates, and every add sets flush.
/// </summary>
public class AbilitiesSave : BaseSave<AbilitiesSave, AbilitiesSave.Controller>
{
    public XmlDictionary<string, int> abilities = new XmlDictionary<string, int>();

    public class Controller : BaseController
    {

        public bool HasAbility(string item)
        {
            return _save.abilities.ContainsKey(item);
        }

        public void AddAbility(string item)
        {
            if (!_save.abilities.ContainsKey(item))
            {
                _save.abilities.Add(item, 1);
            }
            flush = true;
        }
    }
}
