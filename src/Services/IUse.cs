namespace Carbon.Core.Services
{
	/// <summary>
	/// This gives a <see cref="Service"/>  the ability to declare dependencies on other Services, by type.
	/// </summary>
	/// <typeparam name="TService">The <see cref="Service"/> type that the current service depends upon.</typeparam>
	public interface IUse<TService>
	{
		/// <summary>
		/// Call reference assignments here.
		/// <br/> This will typically be the target's internal references to the target <see cref="Service"/>
		/// </summary>
		/// <param name="service">The referenced service.</param>
		void Bind(TService service);

		/// <summary>
		/// This is called when any of the bound services are uninstalled
		/// </summary>
		/// <param name="service"></param>
		void Unbind(TService service);
	}
}
