using System;
using Prism.Events;

namespace TennisUmpireXamarin.Events
{
    /// <summary>
    /// Carries the id of the match whose live page is to be shown.
    /// </summary>
    public class NavigateToLivePageEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// Carries a link that the app was opened with.
    /// </summary>
    public class NavigateToUrlEvent : PubSubEvent<Uri>
    {
    }

    /// <summary>
    /// Carries no payload; raised when the user grants access to the contacts.
    /// </summary>
    public class ContactsPermissionsGrantedEvent : PubSubEvent
    {
    }
}
