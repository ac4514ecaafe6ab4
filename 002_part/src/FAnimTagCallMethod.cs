using System;
using System.Xml;

/// <summary>
/// A tag that calls a public method of the responder by name, with string arguments:
/// &lt;Tag Type="CallMethod" Time="0.5" Method="StopWorldWait" Params="attack"/&gt; (Params split at
/// commas; none when absent).
/// </summary>
public class FAnimTagCallMethod : FAnimTag
{
	public string MethodName { get; protected set; }

	public object[] Params { get; protected set; }

	public FAnimTagCallMethod(XmlElement element) : base(AnimTagTypes.CallMethod, element)
	{
		MethodName = element.GetAttrib("Method", string.Empty);
		string list = element.GetAttrib("Params", string.Empty);
		Params = FUtil.Valid(list) ? list.Split(',') : new object[0];
	}
}
