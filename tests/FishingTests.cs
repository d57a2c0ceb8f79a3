/*
 * Checks the fishing gameplay. A flint spear thrown at a fish kills it and lands as a spear that
 * carries the species, which picking it up turns back into the fish at its quality. The NeckTail
 * bait is the pole's ammo, the pole's cast speeds are 0.6 of the rod's, and a fish in one place
 * accepts the bait while one farther out does not. The rod's float costs three quarters of the
 * usual stamina, while the pole's float keeps the values of the prefab it comes from.
 */
using UnityEngine;
using Xunit;

namespace CalreTo.Tests
{
    [Collection("Game")]
    public class FishingTests
    {
        [Fact]
        public void ThrownSpearCatchesAFishAndPickingItUpGivesTheFish()
        {
            Player p = G.NewPlayer(new Vector3(0f, 31f, 590f), "SpearFlint");
            ItemDrop.ItemData spear = p.GetInventory().GetItem("SpearFlint", -1, true);
            GameObject fish = World.Spawn("Fish1", new Vector3(0f, 28f, 600f));
            fish.GetComponent<ItemDrop>().SetQuality(3);
            // The projectile is spawned 0.45 to the side of the fish and 3 above it. Setup is then
            // called directly with a downward speed of 10, so no attack animation is needed.
            GameObject thrown = Object.Instantiate(spear.m_shared.m_attack.m_attackProjectile, new Vector3(0.45f, 31f, 600f), Quaternion.identity);
            thrown.GetComponent<Projectile>().Setup(p, new Vector3(0f, -10f, 0f), spear);
            // The spear is taken from the inventory, as a real throw would do, so the later pickup
            // count is not muddied.
            p.GetInventory().RemoveItem(spear, 1);
            Engine.Run(1f);
            // Unity's overloaded == makes a destroyed object equal null, which is how the kill is
            // detected.
            Assert.True(fish == null);

            // The spear is searched within 1 of a point 2 below where the fish was.
            ItemDrop dropped = G.Near<ItemDrop>(new Vector3(0f, 26f, 600f), 1f, d => d.name.StartsWith("SpearFlint"));
            Assert.NotNull(dropped);
            // The caught species is read back from the dropped spear's network data, not from a
            // component.
            Assert.Equal("Fish1", G.Zdo(dropped).GetString("OdinSpearedFishSpecies"));
            Assert.NotNull(dropped.transform.Find("Fish1_CaughtVisual"));
            Assert.True(p.Pickup(dropped.gameObject));
            // Quality 3 must survive the whole chain from the fish, through the spear, to the
            // inventory.
            Assert.Equal(1, p.GetInventory().CountItems("$animal_fish1", 3));
        }

        [Fact]
        public void NeckTailIsThePolesBaitAndMeadowsFishTakeIt()
        {
            ItemDrop neckTail = G.Prefab("NeckTail").GetComponent<ItemDrop>();
            Assert.Equal(ItemDrop.ItemData.ItemType.AmmoNonEquipable, neckTail.m_itemData.m_shared.m_itemType);
            ItemDrop.ItemData.SharedData pole = G.Prefab("OdinFishPole").GetComponent<ItemDrop>().m_itemData.m_shared;
            Player p = G.NewPlayer(new Vector3(0f, 31f, 690f), "FishingBait", "NeckTail");
            // The player carries both FishingBait and NeckTail, and the pole's ammo lookup must
            // pick NeckTail.
            Assert.Same(neckTail.gameObject, p.GetInventory().GetAmmoItem(pole.m_ammoType).m_dropPrefab);

            Attack rod = G.Prefab("FishingRod").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack;
            // The last argument is decimal places, so the speeds must match 0.6 of the rod's to
            // four places.
            Assert.Equal(rod.m_projectileVel * 0.6f, pole.m_attack.m_projectileVel, 4);
            Assert.Equal(rod.m_projectileVelMin * 0.6f, pole.m_attack.m_projectileVelMin, 4);

            // Both fish are the same prefab and differ only in position (z 700 against z 1500), so
            // whether the bait is taken depends on where each fish spawns.
            GameObject meadows = World.Spawn("Fish1", new Vector3(0f, 28f, 700f));
            GameObject ocean = World.Spawn("Fish1", new Vector3(0f, 28f, 1500f));
            Assert.Contains(meadows.GetComponent<Fish>().m_baits, b => b.m_bait == neckTail);
            Assert.DoesNotContain(ocean.GetComponent<Fish>().m_baits, b => b.m_bait == neckTail);
            Object.Destroy(meadows);
            Object.Destroy(ocean);
        }

        [Fact]
        public void RodFloatCostsThreeQuartersStaminaPoleFloatUnchanged()
        {
            Player p = G.NewPlayer(new Vector3(-100f, 31f, 800f), "FishingRod", "OdinFishPole");
            FishingFloat vanilla = G.Prefab("FishingFloat").GetComponent<FishingFloat>();
            // The function spawns the item's float projectile and calls Setup, which is where
            // per-item stamina values are applied, then destroys the object. The returned
            // component's fields are read afterwards.
            FishingFloat Cast(string rodName)
            {
                ItemDrop.ItemData rod = p.GetInventory().GetItem(rodName, -1, true);
                GameObject go = Object.Instantiate(rod.m_shared.m_attack.m_attackProjectile, p.transform.position, Quaternion.identity);
                FishingFloat cast = go.GetComponent<FishingFloat>();
                cast.Setup(p, Vector3.forward * rod.m_shared.m_attack.m_projectileVel, rod);
                Object.Destroy(go);
                return cast;
            }
            FishingFloat byRod = Cast("FishingRod");
            FishingFloat byPole = Cast("OdinFishPole");
            Assert.Equal(vanilla.m_hookedStaminaPerSec * 0.75f, byRod.m_hookedStaminaPerSec, 4);
            Assert.Equal(vanilla.m_hookedStaminaPerSecMaxSkill * 0.75f, byRod.m_hookedStaminaPerSecMaxSkill, 4);
            Assert.Equal(vanilla.m_pullStaminaUse * 0.75f, byRod.m_pullStaminaUse, 4);
            // The pole's float must equal the prefab's values exactly, with no factor applied.
            Assert.Equal(vanilla.m_hookedStaminaPerSec, byPole.m_hookedStaminaPerSec);
            Assert.Equal(vanilla.m_pullStaminaUse, byPole.m_pullStaminaUse);
        }
    }
}
