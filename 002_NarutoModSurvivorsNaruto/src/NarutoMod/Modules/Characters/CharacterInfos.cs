/*
 * What a survivor is built from: the body's tokens, look and stats (BodyInfo) and which child of
 * the model renders with which material (CustomRendererInfo).
 */
using UnityEngine;

namespace NarutoMod.Modules.Characters
{
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor;
        public float sortPosition;

        public GameObject crosshair;
        // null: the body spawns without a drop pod
        public GameObject podPrefab;

        public float maxHealth;
        public float healthGrowth;
        public float healthRegen;
        public float regenGrowth;
        public float damage;
        public float damageGrowth;
        public float moveSpeed;
        public float armor;
        public int jumpCount;

        // on: the body works its level growth out from the base values, as the vanilla survivors do
        public bool autoCalculateLevelStats;
    }

    public class CustomRendererInfo
    {
        public string childName;
        // null keeps the renderer's own material
        public Material material;
    }
}
