using System;
using System.Runtime.Serialization;

using LANLETRA.HDT.HDTLib;

namespace LANLETRA.HDT.Features.TargetMemorySearch
{
	/// <summary>
	/// Saved data of the Target Memory Search controller: the search keeps no state of its own, so
	/// only the base revision keys are stored.
	/// </summary>
	[Serializable]
	public class TargetMemorySearchControllerData : ControllerData
	{
		public TargetMemorySearchControllerData() : base()
		{
		}

		public TargetMemorySearchControllerData(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
