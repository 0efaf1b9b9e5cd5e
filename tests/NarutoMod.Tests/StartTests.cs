using System.Linq;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginStartRegistersTheSurvivorAndSpawnsNaruto()
        {
            var body = Host.Start();
            Assert.NotNull(body);
            Assert.Contains(RoR2.ContentManagement.ContentManager.StandInPacks.SelectMany(p => p.survivorDefs), s => s.bodyPrefab && s.bodyPrefab.name == "NarutoBody");
            Assert.True(Host.Until(() => Host.Machine(body, "Body").state is NarutoMain, 3f));
        }

        [Fact]
        public void PrimaryComboHitsTheEnemy()
        {
            var body = Host.Start();
            Host.Until(() => Host.Machine(body, "Body").state is NarutoMain, 3f);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 2f));
            Host.Tap(KeyCode.Mouse0);
            Host.Step(0.5f);
            Assert.True(enemy.healthComponent.health < enemy.healthComponent.fullHealth);
        }
    }
}
