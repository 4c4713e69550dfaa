/// <summary>
/// Promo codes the player has redeemed. The stored value is always 1 and serves only as a presence
/// marker.
/// </summary>
public class MGMCodesSave : BaseSave<MGMCodesSave, MGMCodesSave.Controller>
{
	public XmlDictionary<string, int> codes = new XmlDictionary<string, int>();

	public class Controller : BaseController
	{
		public bool HasCode(string code)
		{
			return _save.codes.ContainsKey(code);
		}

		public void AddCode(string code)
		{
			if (!_save.codes.ContainsKey(code))
			{
				_save.codes.Add(code, 1);
			}
			flush = true;
		}
	}
}
