using System.Collections;
using TFBGames;
using UnityEngine;
using UnityEngine.Events;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using Unity.Entities;

namespace TraversalWeapons
{
    // gravity gun: grabs a prop or the target when firing, and catches enemy projectiles
    public class GravityGun : MonoBehaviour
    {
        // max projectiles held at once
        public static int howmanyitcanbehold = 5;

        // projectiles being held right now
        public int howmanyheld;

        // range weapon doing the firing
        private RangeWeapon myrngwepon;

        // muzzle glow light
        private Light makfrontglo;

        // next time a projectile scan may run
        private float nextscantimm;

        private void Update()
        {
            // scan for projectiles to catch at most every 0.05 seconds
            if (!gravcatchproj.catchon || Time.time < nextscantimm)
            {
                return;
            }
            // Advanced as soon as a scan is due, even if the checks below return early.
            nextscantimm = Time.time + 0.05f;
            if (myrngwepon == null || myrngwepon.connectedData == null)
            {
                return;
            }

            Unit shootr = myrngwepon.connectedData.unit;
            if (gravpuntguy.guyisgone(shootr))
            {
                return;
            }
            // Each catch adds to this gun's howmanyheld, and the scan stops catching at
            // howmanyitcanbehold, which all guns share.
            gravcatchproj.LookForProjectiles(shootr, this);
        }

        private void Start()
        {
            // cached from the spawned weapon instance
            myrngwepon = GetComponentInChildren<RangeWeapon>(true);
            if (myrngwepon != null)
            {
                myrngwepon.getAttackCallEvent.AddListener(zapthetarget);
            }

            // small orange light at the muzzle end
            Transform gunmodel = transform.Find("gravgunmodel");
            GameObject glowobj = new GameObject("gravgunfrontglow");
            // Parented under the model child when present, otherwise the weapon root. Passing
            // false keeps the local offset relative to that parent.
            glowobj.transform.SetParent(gunmodel != null ? gunmodel : transform, false);
            glowobj.transform.localPosition = new Vector3(0f, 0.07f, 0.2f);
            makfrontglo = glowobj.AddComponent<Light>();
            makfrontglo.type = LightType.Point;
            makfrontglo.color = new Color(1f, 0.5f, 0f);
            makfrontglo.range = 6f;
            // Starts off and is only switched on by dothaglow.
            makfrontglo.enabled = false;
        }

        private void zapthetarget()
        {
            // who is firing and who is being aimed at
            DataHandler shootdata = myrngwepon.connectedData;
            if (shootdata == null || shootdata.targetMainRig == null)
            {
                return;
            }

            // grab a nearby prop first if there is one
            Rigidbody prop = gravpuntprop.findaprop(shootdata.mainRig.position);
            if (prop != null)
            {
                gravpuntprop.grabdaprop(shootdata.unit, prop, this);
                return;
            }

            // otherwise grab the targeted unit
            gravpuntguy.grabdaguy(shootdata.unit, shootdata.targetMainRig.transform.root.GetComponentInChildren<Unit>(), this);
        }

        // glow running now, stopped when a newer one starts so it can't switch the light off early
        private Coroutine glowing;

        public void glowfor(float howlong)
        {
            if (glowing != null)
            {
                StopCoroutine(glowing);
            }
            glowing = StartCoroutine(dothaglow(howlong));
        }

        private IEnumerator dothaglow(float howlong)
        {
            makfrontglo.enabled = true;

            // fade the glow in and out over the duration
            float howlongglowed = 0f;
            while (howlongglowed < howlong)
            {
                // Half a sine period: intensity 0 at the start, peaking at 4 halfway (0.2 s into a
                // 0.4 s hold), back toward 0 at the end.
                makfrontglo.intensity = Mathf.Sin(howlongglowed / howlong * Mathf.PI) * 4f;
                howlongglowed += Time.deltaTime;
                yield return null;
            }
            makfrontglo.enabled = false;
        }
    }
}
