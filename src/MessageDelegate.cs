/*
 * Declares a callback type that takes a text message and an integer value.
 */
namespace CyreZo
{
	public delegate void MessageDelegate(string message, int newValue);
}
