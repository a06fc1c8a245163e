using System.Collections.Generic;
using UnityEngine;

namespace VelteVio
{
	public static class E
	{
		/// <summary>
		/// Aggiunge un attributo tipizzato (S, N, SS) al form SaveItem del PHP
		/// </summary>
		public static void AddDynamo(WWWForm form, int index, string key, object value)
		{
			form.AddField("attributes[" + index + "]", key);
			List<string> set = value as List<string>;
			if (set != null)
			{
				form.AddField("types[" + index + "]", "SS");
				for (int i = 0; i < set.Count; i++)
				{
					form.AddField("values[" + index + "][" + i + "]", set[i]);
				}
				return;
			}
			form.AddField("types[" + index + "]", value is string ? "S" : "N");
			form.AddField("values[" + index + "]", value == null ? string.Empty : value.ToString());
		}
	}
}
