using UnityEngine;

namespace Daltebex
{
	/// <summary>
	/// Componente degli analytics (su "GAv3"): versione dell'app inviata con gli eventi di Anal
	/// </summary>
	public class Analytics : MonoBehaviour
	{
		public string appVersion;
	}
}
