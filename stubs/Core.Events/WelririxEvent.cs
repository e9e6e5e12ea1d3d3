// Stand-in for the Welririx platform (not the real platform): business events and their handlers.
// A formula field of a component is a held event handler (HandlerKey; 1 or less means none).
using Welririx.Core.Business;

namespace Welririx.Core
{
	public interface IEventHandler : IComponent
	{
		int HandlerKey { get; set; }
		string HandlerDisplayName { get; set; }
	}

	public interface IEventHandlerCollection : IComponentCollection { }

	public interface IWelririxEvent : IComponent
	{
		string ProductFamilyName { get; set; }
		string BusinessObjectName { get; set; }
		string Name { get; set; }
		IEventHandlerCollection AssociatedEvents { get; }
	}

	/// <summary>A handler of an event: the formula a user picks. Its rows name their event by EventKey.</summary>
	public class WelririxEventHandler : Component, IEventHandler
	{
		protected override string[] KeyFields => new[] { "HandlerKey" };
		protected override string[] IDFields => new[] { "HandlerDisplayName" };
		public int HandlerKey { get => Get<int>("HandlerKey"); set => Set("HandlerKey", value); }
		public string HandlerDisplayName { get => Get<string>("HandlerDisplayName") ?? NullDefault.StringDefault; set => Set("HandlerDisplayName", value); }
		public int EventKey { get => Get<int>("EventKey"); set => Set("EventKey", value); }
	}

	public class WelririxEventHandlerCollection : ComponentCollection<WelririxEventHandler>, IEventHandlerCollection
	{
		public int EventKey { get => GetFilter("EventKey"); set => SetFilter("EventKey", value); }
	}

	/// <summary>An event of a business object; found by family, object and name.</summary>
	public class WelririxEvent : Component, IWelririxEvent
	{
		protected override string[] KeyFields => new[] { "EventKey" };
		protected override string[] IDFields => new[] { "ProductFamilyName", "BusinessObjectName", "Name" };
		public int EventKey { get => Get<int>("EventKey"); set => Set("EventKey", value); }
		public string ProductFamilyName { get => Get<string>("ProductFamilyName"); set => Set("ProductFamilyName", value); }
		public string BusinessObjectName { get => Get<string>("BusinessObjectName"); set => Set("BusinessObjectName", value); }
		public string Name { get => Get<string>("Name"); set => Set("Name", value); }
		public IEventHandlerCollection AssociatedEvents => Collection<WelririxEventHandlerCollection>("AssociatedEvents", "EventKey");
	}
}
