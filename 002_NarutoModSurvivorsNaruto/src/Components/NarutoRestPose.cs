/*
 * Records, once at construction, a world-space rest matrix for each bone of each skinned mesh
 * under the model. Position and Rotation read its translation and rotation, and return the bone's
 * live transform for bones not recorded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    // World-space bind pose of every bone used by the model's skinned meshes.
    public class NarutoRestPose
    {
        private readonly Dictionary<Transform, Matrix4x4> rest = new Dictionary<Transform, Matrix4x4>();

        public NarutoRestPose(Transform model)
        {
            // The true argument includes inactive children, so hidden meshes add their bones too.
            foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (!smr.sharedMesh)
                    continue;
                Matrix4x4[] bindposes = smr.sharedMesh.bindposes;
                Transform[] bones = smr.bones;
                Matrix4x4 meshToWorld = smr.transform.localToWorldMatrix;
                for (int i = 0; i < bones.Length && i < bindposes.Length; i++)
                {
                    // The first mesh listing a bone wins. The inverse bindpose maps bone space to
                    // mesh space, and the mesh's matrix at construction then takes it to world
                    // space.
                    if (bones[i] && !rest.ContainsKey(bones[i]))
                        rest[bones[i]] = meshToWorld * bindposes[i].inverse;
                }
            }
        }

        public bool Has(Transform t)
        {
            return t && rest.ContainsKey(t);
        }

        public Vector3 Position(Transform t)
        {
            if (!rest.TryGetValue(t, out Matrix4x4 m))
                return t.position;
            // Column 3 of the matrix holds the translation.
            return m.GetColumn(3);
        }

        public Quaternion Rotation(Transform t)
        {
            if (!rest.TryGetValue(t, out Matrix4x4 m))
                return t.rotation;
            return m.rotation;
        }
    }
}
