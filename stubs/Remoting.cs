// Stand-in for the maker's Sage.Remoting library: the base of objects that cross application domains.
using System;

namespace Sage.Remoting
{
	/// <summary>
	/// A MarshalByRefObject base class.
	/// </summary>
	public abstract class MarshalByRefBase : MarshalByRefObject
	{
	}
}
