/*
 * Checks the ship-mounted fish net. Each test spawns a Karve, attaches a net through its stern
 * cleat, and then watches the ship's network data: a bool flag marks an attached net, and a string
 * records the catch. The tests cover which ships get a cleat, attaching, catching only while
 * towed, and returning the catch. They also cover a troll breaking the net, the refusal messages,
 * the 15-quality capacity and parsing of the catch record. Each test places its ship at a
 * different spot so the tests do not meet.
 */
using UnityEngine;
using Xunit;

namespace CalreTo.Tests
{
    [Collection("Game")]
    public class NetTests
    {
        private const string Attached = "OdinFishNetAttached";
        private const string Caught = "OdinNetCaughtFish";

        private static GameObject Karve(float x, float z, out GameObject cleat, out Player p)
        {
            GameObject ship = World.Spawn("Karve", new Vector3(x, 30f, z));
            // The first attach point found under the ship is taken as its cleat.
            cleat = ship.GetComponentInChildren<ShipNetAttachPoint>().gameObject;
            // The player stands 5 behind the ship on the x axis.
            p = G.NewPlayer(new Vector3(x - 5f, 30f, z));
            return ship;
        }

        /// <summary>
        /// This gives null until a deployed net's catch zone lies within 8 of the cleat.
        /// </summary>
        private static NetCatchZone Net(GameObject cleat) => G.Near<NetCatchZone>(cleat.transform.position, 8f);

        [Fact]
        public void OnlyKarveAndVikingShipsGetASternCleat()
        {
            foreach ((string name, bool has) in new[] { ("Karve", true), ("VikingShip", true), ("VikingShip_Ashlands", true), ("Raft", false) })
            {
                GameObject ship = World.Spawn(name, new Vector3(-400f, 30f, 400f));
                Transform anchor = ship.transform.Find("OdinFishNetAnchor");
                // A ship passes only if both the named anchor and an attach point under it exist,
                // and a Raft must have neither.
                Assert.Equal(has, anchor != null && anchor.GetComponentInChildren<ShipNetAttachPoint>() != null);
                Object.Destroy(ship);
                // A short run between ships lets each destroy take effect before the next ship
                // spawns at the same place.
                Engine.Run(0.02f);
            }
        }

        [Fact]
        public void CleatAttachesNetTowedNetCatchesAndCleatReturnsCatch()
        {
            GameObject ship = Karve(400f, 0f, out GameObject cleat, out Player p);
            Rigidbody body = ship.GetComponent<Rigidbody>();
            ZDO zdo = G.Zdo(ship.transform);
            p.GetInventory().AddItem(G.Prefab("OdinFishNet"), 1);
            Assert.True(p.Interact(cleat, false, false));
            Assert.True(zdo.GetBool(Attached));
            Assert.Null(p.GetInventory().GetItem("OdinFishNet", -1, true));
            // While the net is attached, the ship's sail force factor is 0.07 and its backward
            // force is 0.35. Retrieving the net puts the factor back to 0.1.
            Assert.Equal(0.07f, ship.GetComponent<Ship>().m_sailForceFactor, 4);
            Assert.Equal(0.35f, ship.GetComponent<Ship>().m_backwardForce, 4);
            // The net needs this time to deploy before its catch zone can be found.
            Engine.Run(1.2f);
            NetCatchZone net = Net(cleat);
            Assert.NotNull(net);

            GameObject fish = World.Spawn("Fish1", net.transform.position);
            fish.GetComponent<ItemDrop>().SetQuality(2);
            Engine.Run(1f);
            // A still ship's net must leave the fish alone for a full second.
            Assert.True(fish != null, "an idle net caught a fish");
            // Moving the ship at 3 along z for 4 seconds counts as towing, so the net catches the
            // fish.
            body.linearVelocity = new Vector3(0f, 0f, 3f);
            Engine.Run(4f);
            Assert.True(fish == null, "the towed net did not catch the fish");
            World.Spawn("Boar", net.transform.position);
            Engine.Run(0.2f);
            // The catch record lists each catch in order as species:quality, with entries joined
            // by semicolons.
            Assert.Equal("Fish1:2;Boar:5", zdo.GetString(Caught));
            Assert.NotNull(net.transform.parent.Find("Ring15").Find("Fish1_CaughtVisual"));
            DynamicRope rope = net.transform.parent.GetComponentInChildren<DynamicRope>();
            // The rope's midpoint sits exactly between its two ends, and its y scale is half the
            // distance between them.
            Assert.True((rope.PointA.position + rope.PointB.position) / 2f == rope.transform.position);
            Assert.Equal((rope.PointA.position - rope.PointB.position).magnitude / 2f, rope.transform.lossyScale.y, 3);

            body.linearVelocity = Vector3.zero;
            // Interacting on a stopped ship retrieves the net. The fish drops near the player at
            // its recorded quality 2, and the flag and record are cleared.
            Assert.True(p.Interact(cleat, false, false));
            Assert.NotNull(p.GetInventory().GetItem("OdinFishNet", -1, true));
            ItemDrop got = G.Near<ItemDrop>(p.transform.position, 1.5f, d => d.name.StartsWith("Fish1"));
            Assert.NotNull(got);
            Assert.Equal(2, got.m_itemData.m_quality);
            Assert.False(zdo.GetBool(Attached));
            Assert.Equal("", zdo.GetString(Caught));
            Assert.Equal(0.1f, ship.GetComponent<Ship>().m_sailForceFactor, 4);
            Engine.Run(0.1f);
            // The catch zone is destroyed once the net is taken back.
            Assert.True(net == null);
            Object.Destroy(ship);
            Object.Destroy(got.gameObject);
        }

        [Fact]
        public void TrollAtTheMouthBreaksEvenAnIdleNet()
        {
            GameObject ship = Karve(500f, -200f, out GameObject cleat, out Player p);
            ZDO zdo = G.Zdo(ship.transform);
            p.GetInventory().AddItem(G.Prefab("OdinFishNet"), 1);
            p.Interact(cleat, false, false);
            Engine.Run(1.2f);
            NetCatchZone net = Net(cleat);
            // One sound, and only one, must play within 0.1 of the troll reaching the mouth.
            int sounds = G.Sounds.Count;
            GameObject troll = World.Spawn("Troll", net.transform.position);
            Engine.Run(0.1f);
            Assert.Equal(sounds + 1, G.Sounds.Count);
            Engine.Run(1f);
            // The mouth's position is saved before the net breaks, because the dropped net is
            // searched for there afterwards.
            Vector3 mouth = net.transform.position;
            // The net still holds 1.1 after the troll appears and is gone by 1.7, even though the
            // ship never moved.
            Assert.True(zdo.GetBool(Attached));
            Engine.Run(0.6f);
            Assert.False(zdo.GetBool(Attached));
            ItemDrop dropped = G.Near<ItemDrop>(mouth, 1.5f, d => d.name.StartsWith("OdinFishNet"));
            Assert.NotNull(dropped);
            Object.Destroy(ship);
            Object.Destroy(troll);
            Object.Destroy(dropped.gameObject);
        }

        [Fact]
        public void CleatRefusesWithoutNetOnAFastShipAndWithoutRoom()
        {
            GameObject ship = Karve(600f, -400f, out GameObject cleat, out Player p);
            Rigidbody body = ship.GetComponent<Rigidbody>();
            ZDO zdo = G.Zdo(ship.transform);
            p.Interact(cleat, false, false);
            // With no net in the inventory, the cleat only shows a message.
            Assert.Equal("Need a Fish Net to attach here.", p.m_lastMessage);

            p.GetInventory().AddItem(G.Prefab("OdinFishNet"), 1);
            // Speed 2 is too fast to attach, so the net stays in the inventory and the flag stays
            // false.
            body.linearVelocity = new Vector3(0f, 0f, 2f);
            p.Interact(cleat, false, false);
            Assert.Equal("The boat needs to slow down before the net can be attached.", p.m_lastMessage);
            Assert.False(zdo.GetBool(Attached));
            Assert.NotNull(p.GetInventory().GetItem("OdinFishNet", -1, true));

            body.linearVelocity = Vector3.zero;
            p.Interact(cleat, false, false);
            // A catch is written straight into the record so the retrieval checks have something
            // to return.
            zdo.Set(Caught, "Fish1:2");
            body.linearVelocity = new Vector3(0f, 0f, 2f);
            p.Interact(cleat, false, false);
            Assert.Equal("The boat needs to slow down before the net can be retrieved.", p.m_lastMessage);

            body.linearVelocity = Vector3.zero;
            // With a full inventory, retrieval is refused and both the flag and the record are
            // left unchanged.
            G.Fill(p);
            p.Interact(cleat, false, false);
            Assert.Equal("No room in inventory for the Fish Net.", p.m_lastMessage);
            Assert.True(zdo.GetBool(Attached));
            Assert.Equal("Fish1:2", zdo.GetString(Caught));
            Object.Destroy(ship);
        }

        [Fact]
        public void NetHoldsUpTo15QualityInAll()
        {
            NetFishCollector net = new GameObject("collector").AddComponent<NetFishCollector>();
            // The reservations add 5, 5 and 4 to make 14. A further 2 would reach 16, which is
            // over 15 and refused, while 1 brings the total to exactly 15.
            Assert.True(net.TryReserve(5) && net.TryReserve(5) && net.TryReserve(4));
            Assert.False(net.TryReserve(2));
            Assert.True(net.TryReserve(1));
            Assert.Equal(15, net.TotalQuality);
            Object.Destroy(net.gameObject);
        }

        [Fact]
        public void CatchRecordParsesEmptyMissingAndBadQuality()
        {
            // Empty and null records both parse to no entries.
            Assert.Empty(NetFishCollector.ParseCaughtFish(""));
            Assert.Empty(NetFishCollector.ParseCaughtFish(null));
            // A missing quality ("Fish2") and a quality that is not a number ("Neck:x") both parse
            // as quality 1.
            Assert.Equal(new[] { ("Fish1", 3), ("Fish2", 1), ("Neck", 1) }, NetFishCollector.ParseCaughtFish("Fish1:3;Fish2;Neck:x"));
        }
    }
}
