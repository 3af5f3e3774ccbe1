using UnityEngine;

namespace Haunted
{
    /// <summary>
    /// The Ancient creature type: an amphibious two-chunk body, a light head (chunk 0) and a
    /// heavier body (chunk 1), built here as Mario's and the Ratrat's are.
    /// </summary>
    public class Ancient : Creature
    {
        public Ancient(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
        {
            this.bodyChunks = new BodyChunk[2];
            this.bodyChunks[0] = new BodyChunk(this, 0, new Vector2(0f, 0f), 7f, 0.2f);
            this.bodyChunks[1] = new BodyChunk(this, 1, new Vector2(0f, 0f), 9f, 0.4f);
            this.bodyChunkConnections = new PhysicalObject.BodyChunkConnection[1];
            this.bodyChunkConnections[0] = new PhysicalObject.BodyChunkConnection(this.bodyChunks[0], this.bodyChunks[1], 14f, PhysicalObject.BodyChunkConnection.Type.Normal, 1f, 0.5f);
            this.airFriction = 0.999f;
            this.gravity = 0.9f;
            this.bounce = 0.1f;
            this.surfaceFriction = 0.4f;
            this.collisionLayer = 1;
            this.waterFriction = 0.96f;
            this.buoyancy = 0.95f;
        }
    }
}
