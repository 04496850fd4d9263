/*
 * Stand-in for Framework.Win.MessageBoxTypes, the outside enum of message-box icons.
 */
namespace Framework.Win
{
	public enum MessageBoxTypes
	{
		Error,
		Information,
		Question
	}
}
