namespace Carbon.Core.Threading
{
	public delegate void ProfileStart (string scope);

	public delegate void ProfileEnd ();
}
