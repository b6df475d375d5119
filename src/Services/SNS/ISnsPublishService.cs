using System.Collections.Generic;

namespace act.web.api.Services.SNS
{
	/// <summary>
	/// Sends messages to the configured notification topic.
	/// </summary>
	public interface ISnsPublishService
	{
		void Publish<T>(T obj, string messageGroupId = null, Dictionary<string, string> attributes = null);
	}
}
