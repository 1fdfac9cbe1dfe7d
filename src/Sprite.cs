/*
 * Describes a sprite object. Its color, texture, blending and placement flags come from a
 * parameter object, and each unset value gets a default, some of them derived from other flags.
 * updateMatrix rebuilds the local matrix from position with zero rotation and an optional x/y
 * scale, then flags the world matrix for recomputation.
 */
using System;
using System.Linq;

namespace Vector_Functions_3D
{
    public class Sprite : Object3D
    {
        /// <summary>
        /// Shared static offset vectors. Assigning one as a sprite's alignment shares the instance,
        /// so changing it in place affects every sprite using it.
        /// </summary>
        public class SpriteAlignment
        {
            public static Vector2 topLeft = new Vector2(1, -1);
            public static Vector2 topCenter = new Vector2(0, -1);
            public static Vector2 topRight = new Vector2(-1, -1);
            public static Vector2 centerLeft = new Vector2(1, 0);
            public static Vector2 center = new Vector2(0, 0);
            public static Vector2 centerRight = new Vector2(-1, 0);
            public static Vector2 bottomLeft = new Vector2(1, 1);
            public static Vector2 bottomCenter = new Vector2(0, 1);
            public static Vector2 bottomRight = new Vector2(-1, 1);
        }

        public object Object = null;
        public Color color = null;
        public Texture map = null;
        public int? blending = null;
        public Material.BlendDestination? blendSrc = null;
        public Material.BlendDestination? blendDst = null;
        public Material.BlendEquation? blendEquation = null;
        public bool? useScreenCoordinates = null;
        public bool? mergeWith3D = null;
        public bool? affectedByDistance = null;
        public bool? scaleByViewport = null;
        public Vector2 alignment = null;
        public Vector3 rotation3d = null;
        public double opacity = 1;
        public Vector2 uvOffset = null;
        public Vector2 uvScale = null;

        public Sprite(Parameter parameters)
        {
            // Defaults to white (0xffffff) and to a new empty texture.
            color = parameters.color.HasValue ? new Color(parameters.color.Value) : new Color(0xffffff);
            map = parameters.map != null ? parameters.map : new Texture();

            blending = parameters.blending.HasValue ? parameters.blending : Three.NormalBlending;
            blendSrc = parameters.blendSrc.HasValue ? parameters.blendSrc : Material.BlendDestination.SrcAlphaFactor;
            blendDst = parameters.blendDst.HasValue ? parameters.blendDst : Material.BlendDestination.OneMinusSrcAlphaFactor;
            blendEquation = parameters.blendEquation.HasValue ? parameters.blendEquation : Material.BlendEquation.AddEquation;

            // The defaults cascade. With nothing set, useScreenCoordinates is true, mergeWith3D
            // and affectedByDistance are false, and scaleByViewport is true. Setting
            // useScreenCoordinates false flips all three dependent defaults.
            useScreenCoordinates = parameters.useScreenCoordinates.HasValue ? parameters.useScreenCoordinates : true;
            mergeWith3D = parameters.mergeWith3D.HasValue ? parameters.mergeWith3D : !useScreenCoordinates;
            affectedByDistance = parameters.affectedByDistance.HasValue ? parameters.affectedByDistance : !useScreenCoordinates;
            scaleByViewport = parameters.scaleByViewport.HasValue ? parameters.scaleByViewport : !affectedByDistance;

            // A null alignment fails the type test and falls back to the shared center constant.
            alignment = parameters.alignment is Vector2 ? parameters.alignment : SpriteAlignment.center;
            // rotation3d is the same vector as the inherited rotation, so the reset in
            // updateMatrix zeroes that rotation too.
            rotation3d = rotation;
            opacity = 1;

            uvOffset = new Vector2(0, 0);
            uvScale = new Vector2(1, 1);
        }

        public void updateMatrix()
        {
            this.matrix.setPosition(this.position);

            rotation3d.set(0, 0, 0);

            this.matrix.setRotationFromEuler(rotation3d, null);

            // Only x and y are checked. boundRadiusScale is updated only when scaling is applied,
            // so it keeps its last value once the scale returns to 1.
            if (scale.x != 1 || scale.y != 1)
            {
                this.matrix.scale(scale);
                boundRadiusScale = Math.Max(scale.x, scale.y);
            }

            // Flags the world matrix to be recomputed from this new local matrix.
            this.matrixWorldNeedsUpdate = true;
        }
    }
}
