/*
 * Game event that carries the social account link result; FacebookService raises it when a link
 * succeeds.
 */
using leash.core.socialservices;

namespace leash.core.socialservices
{
  public class FacebookLinkedEvent : ZGameEvent
  {
    public readonly LinkSocialAccountResult LinkResult;
    
    public FacebookLinkedEvent(ref LinkSocialAccountResult linkResult)
    {
      LinkResult = linkResult;
    }
  }
}
