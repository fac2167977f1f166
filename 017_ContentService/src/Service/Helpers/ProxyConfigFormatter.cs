/*
 * Extension methods for proxy configs: one tests for a manual proxy with a host, and the other
 * builds an http proxy URL string.
 */
using System.Text;
using Portable.Core.Models;

namespace ContentService.Service.Helpers
{
	public static class ProxyConfigFormatter
	{
		public static bool IsSpecified(this ProxyConfig source)
		{
			return source.Type == ProxyType.Manual && !string.IsNullOrEmpty(source.Hostname);
		}

		public static string ToRfc(this ProxyConfig source)
		{
			if (string.IsNullOrEmpty(source.Hostname))
				return string.Empty;
			
			var stringBuilder = new StringBuilder();
			stringBuilder.Append("http://");
			if (!string.IsNullOrEmpty(source.UserName))
			{
				stringBuilder.Append(source.UserName);
				if (!string.IsNullOrEmpty(source.Password))
				{
					stringBuilder.AppendFormat(":{0}", source.Password);
				}
				stringBuilder.Append("@");
			}
			stringBuilder.AppendFormat("{0}:{1}", source.Hostname, source.Port);
			return stringBuilder.ToString();
		}
	}
}
