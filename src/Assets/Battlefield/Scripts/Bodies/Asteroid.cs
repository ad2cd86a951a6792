/*
 * Builds an asteroid from a server data stream. It reads a size value, then the current and
 * pending cells. It picks the matching texture and displacement map, scales the mesh by the size,
 * and sets its starting visibility.
 */
using System;
using System.Collections.Generic;
using GServer.Containers;
using UnityEngine;

namespace Assets.Battlefield.Scripts.Bodies {
    
    class Asteroid : PhysicalBody {

        /// <summary>
        /// Read in Init and used both as the index into sprites and maps and as the scale
        /// multiplier.
        /// </summary>
        private int _mure;

        public List<Texture> sprites, maps;

        public Asteroid() {
            
        }

        public int mure {
            get { return _mure; }
        }

        public override void Init(DataStorage ds, bool visible) {
            type = ECreatableObjects.asteroid;
            // Read before the cells, so the stream must hold this int ahead of the two coordinates
            // that InitCell reads.
            _mure = ds.ReadInt32();

                try
                {
                    InitCell(ds, true);
                }
                catch (Exception )
                {
                    Debug.Log("Asteroid kostb|J[b");
                }


            material = GetComponent<MeshRenderer>().materials[0];

            // A size with no entry in sprites or maps throws ArgumentOutOfRangeException, and the
            // textures at index 2 are used instead.
            try
            {
                GetComponent<MeshRenderer>().materials[0].mainTexture = sprites[_mure];
                GetComponent<MeshRenderer>().materials[0].SetTexture("_DispTex", maps[_mure]);
            } catch (ArgumentOutOfRangeException ) {
                GetComponent<MeshRenderer>().materials[0].mainTexture = sprites[2];
                GetComponent<MeshRenderer>().materials[0].SetTexture("_DispTex", maps[2]);
                Debug.Log("Низзя так делать " + _mure);
            }
            

            // Each size step adds one standard size. For example, size 2 gives 1.55*2+1 = 4.1 by
            // 1.8*2+1 = 4.6, while the height stays 1.
            var sizeX = standartSizeX * _mure + 1;
            var sizeZ = standartSizeZ * _mure + 1;

            transform.localScale = new Vector3(sizeX, standartSizeY, sizeZ);

            if (soundController == null)
                InitSoundController();

            MakeVisibleAtTheBeginning(visible);
        }
    }
}
