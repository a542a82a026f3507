/*
 * Lists three visibility levels a video can have: public, private and unlisted.
 */
using TechSmith.ExtensibilityFramework.Plugins;

namespace YouTube.Library
{
    public enum Privacy
    {
        Public,
        Private,
        Unlisted
    }
}
