/*
 * Computes output key-value pairs from input key-value pairs and a rules string.
 */
using System.Collections.Generic;

namespace Zenmetor.XMLResolver
{
	public interface IXMLResolver
	{
		IDictionary<string, object> Resolve(IDictionary<string, object> inputValues, string rules);
	}
}
