/*
 * Holds three custom creature template types, which RegisterValues creates and UnregisterValues
 * releases.
 */
namespace Haunted
{
    public static class EnumExt_Haunted
    {

        public static CreatureTemplate.Type Ancient;
        public static CreatureTemplate.Type Mario;
        public static CreatureTemplate.Type Ratrat;
        public static void RegisterValues()
        {

            Ancient = new CreatureTemplate.Type("Ancient", true);
            Mario = new CreatureTemplate.Type("Mario", true);
            Ratrat = new CreatureTemplate.Type("Ratrat", true);
        }
        public static void UnregisterValues()
        {
            // Each field is checked and set to null after it is unregistered, so calling this
            // before RegisterValues, or a second time, skips that field.
            if (Ancient != null)
            {
                Ancient.Unregister();
                Ancient = null;
            }
            if (Mario != null)
            {
                Mario.Unregister();
                Mario = null;
            }
            if (Ratrat != null)
            {
                Ratrat.Unregister();
                Ratrat = null;
            }
        }
    }
}
