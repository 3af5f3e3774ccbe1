namespace Haunted
{
    /// <summary>The Ancient's AI, started by InitiateAIPatch once the body exists.</summary>
    public class AncientAI : ArtificialIntelligence
    {
        public AncientAI(AbstractCreature creature, World world) : base(creature, world)
        {
        }
    }
}
