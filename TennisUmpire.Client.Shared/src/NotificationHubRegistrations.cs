/*
 * Tracks notification template registrations by template name, merging repeated additions into one
 * entry and marking it not registered whenever it changes. GetNewRegistrations returns the pending
 * entries in a new list, but they are the same entry objects, so the caller can set Registerd on
 * them after registering.
 */
using System.Collections.Generic;
using System.Linq;

namespace TennisUmpire.Client.Shared
{
    public class NotificationHubRegistrations
    {
        private readonly List<RegistrationData> _registrationData = new();

        public IList<RegistrationData> GetNewRegistrations()
        {
            return _registrationData
                  .Where( x => !x.Registerd )
                  .ToList();
        }

        public void AddTemplate( string templateName, string template, string[] tags )
        {
            var templateExists = false;
            foreach ( var reg in _registrationData )
            {
                if ( reg.TemplateName != templateName )
                {
                    continue;
                }

                // An empty tag array clears the stored tags; otherwise missing tags are appended,
                // and tags already stored are never removed.
                if ( tags.Length == 0 )
                {
                    reg.Tags.Clear();
                }
                else
                {
                    foreach ( var tag in tags )
                    {
                        if ( !reg.Tags.Contains( tag ) )
                        {
                            reg.Tags.Add( tag );
                        }
                    }
                }

                reg.Template = template;
                templateExists = true;
                // Any update, even with an identical template, makes the entry pending again.
                reg.Registerd = false;
                break;
            }

            if ( !templateExists )
            {
                // A new entry gets its own copy of the tags and starts with Registerd false.
                _registrationData.Add( new RegistrationData {
                    TemplateName = templateName,
                    Template = template,
                    Tags = tags.ToList()
                } );
            }
        }

        public class RegistrationData
        {
            public string Template { get; set; }
            public string TemplateName { get; set; }
            public List<string> Tags { get; set; }
            public bool Registerd { get; set; }
        }
    }
}
