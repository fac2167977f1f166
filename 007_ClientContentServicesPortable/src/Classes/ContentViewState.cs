/*
 * View state is a plain string-keyed dictionary holding values of any type.
 */
using System.Collections.Generic;
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
	public class ContentViewState : Dictionary<string, object>, IContentViewState
	{
	}
}
