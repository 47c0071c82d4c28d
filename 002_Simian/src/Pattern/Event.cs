/*
 * Base event with a settable type identifier, which subclasses may override, and an IsNetwork
 * flag.
 */
namespace Simian.Pattern
{
	#region Enums
	#endregion

	public class Event
	{
		#region Fields

		#endregion

		#region Properties

		public virtual string EventTypeUID
		{
			get;
			set;
		}

		public bool IsNetwork
		{
			get;
			set;
		}

		#endregion

		#region Constructor

		public Event()
		{
		}

		#endregion

		#region Methods

		#endregion
	}
}
