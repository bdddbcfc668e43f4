/*
 * Declares a delegate type for parameterless callbacks that return nothing.
 */
namespace NoLimits
{
	public delegate void PollEventHandler();
}
