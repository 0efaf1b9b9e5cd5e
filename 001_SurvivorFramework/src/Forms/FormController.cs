using System;
using System.Collections.Generic;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Forms
{
    /// <summary>
    /// Holds a body's form. The server marks the active form with its buff; buffs replicate, so
    /// ActiveForm reads the same on every peer. Slot 0 is the base form and stays null.
    /// </summary>
    [DisallowMultipleComponent]
    public class FormController : MonoBehaviour
    {
        // filled by the survivor's own Awake, which may run before ours
        [NonSerialized] public List<FormDef> forms = new List<FormDef>();

        /// <summary>(old form, new form), raised on every peer when the buff changes.</summary>
        public event Action<int, int> onFormChanged;

        CharacterBody body;
        int shownForm;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public int ActiveForm
        {
            get
            {
                if (!body)
                {
                    return 0;
                }
                for (int i = 1; i < forms.Count; i++)
                {
                    if (forms[i] != null && forms[i].buff && body.HasBuff(forms[i].buff))
                    {
                        return i;
                    }
                }
                return 0;
            }
        }

        /// <summary>Called by the owner; the server applies it.</summary>
        public void Request(int form)
        {
            if (!body)
            {
                return;
            }
            if (NetworkServer.active)
            {
                ApplyServer(form);
            }
            else
            {
                new FormRequestMessage(body.netId, form).Send(NetworkDestination.Server);
            }
        }

        /// <summary>Sets the chosen form's buff and clears the others. 0 (or an empty slot) is base.</summary>
        public void ApplyServer(int form)
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }
            for (int i = 1; i < forms.Count; i++)
            {
                if (forms[i] != null && forms[i].buff)
                {
                    body.SetBuffCount(forms[i].buff.buffIndex, i == form ? 1 : 0);
                }
            }
        }

        void FixedUpdate()
        {
            int now = ActiveForm;
            if (now == shownForm)
            {
                return;
            }
            int old = shownForm;
            shownForm = now;
            body.MarkAllStatsDirty();
            onFormChanged?.Invoke(old, now);
        }

        static float Read(Func<float> value)
        {
            return value != null ? value() : 0f;
        }

        // The active form's stats. The drain is not applied here: the pool's owner drains it.
        internal static void InstallHooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += (sender, args) =>
            {
                FormController controller = sender ? sender.GetComponent<FormController>() : null;
                if (!controller)
                {
                    return;
                }
                int form = controller.ActiveForm;
                FormDef def = form > 0 ? controller.forms[form] : null;
                if (def == null)
                {
                    return;
                }
                args.damageMultAdd += Read(def.damage);
                args.moveSpeedMultAdd += Read(def.speed);
                args.attackSpeedMultAdd += Read(def.attackSpeed);
                args.armorAdd += Read(def.armor);
                args.baseRegenAdd += Read(def.regen);
            };
        }
    }
}
