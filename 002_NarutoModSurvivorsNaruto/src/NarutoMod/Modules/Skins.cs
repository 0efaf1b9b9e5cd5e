/*
 * Makes a skin for a model: its name token, icon and root object, with parameters holding a copy
 * of the given renderer infos and no object activations yet (the caller fills them in).
 */
using RoR2;
using UnityEngine;

namespace NarutoMod.Modules
{
    public static class Skins
    {
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
        {
            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = skinName + "Params";
            skinDefParams.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDefParams.gameObjectActivations = new SkinDefParams.GameObjectActivation[0];

            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.skinDefParams = skinDefParams;
            return skinDef;
        }
    }
}
