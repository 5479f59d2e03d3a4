namespace Carbon.Core.Services
{
	/// <summary>
	/// This gives a <see cref="Services.Service"/> the ability to have a major set up and tear down phase, as opposed to injecting dependencies in the constructor.
	/// <br/>
	/// <br/> When using this interface, <see cref="IUse{TService}"/> can also be used.
	/// </summary>
	public interface ISetUp
	{
		/// <summary>
		/// Called when all dependencies have finished binding with the service.
		/// </summary>
		void SetUp();

		/// <summary>
		/// Should always be the opposite operations of <see cref="SetUp"/>
		/// i.e.
		///		Unbinding from events if bound in <see cref="SetUp"/>
		///		Releasing references if retained in <see cref="SetUp"/>
		///		Disposing any objects there were initialized in <see cref="SetUp"/>
		///	etc.
		/// </summary>
		void TearDown();
	}
}
