/*
 * Holds string keys for two settings, each key equal to its own field name.
 */
namespace App3.Domain
{
    public static class ConfigurationHelper
    {
        public static readonly string SHAREMYPOSITION = "SHAREMYPOSITION";
        public static readonly string SELECTEDROOMID = "SELECTEDROOMID";
    }
}
