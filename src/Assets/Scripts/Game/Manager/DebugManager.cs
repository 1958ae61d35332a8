/*
 * Holds inspector debug switches and nested gizmo "work" types that draw points, spheres,
 * rectangles, 2D capsules and lines, each with a colour and a lifetime. Every Work subclass stores
 * its shape. Its draw calls the base first to set Gizmos.color, then issues the Gizmos call. In
 * LateUpdate, a non-negative ColorIndex is copied into GameManager.colorIndex each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app.manager
{
    public class DebugManager : Singleton<DebugManager>
    {
        /// <summary>
        /// The colour is private to the base, so every override must call base.draw() before
        /// drawing, or it inherits whatever Gizmos.color was last set.
        /// </summary>
        private abstract class Work
        {
            public float lifeTime { get; set; }
            private Color col { get; set; }
            public virtual void draw()
            {
                Gizmos.color = col;
            }
            public Work( float t, Color color)
            {
                this.lifeTime = t;
                this.col = color;
            }
        }
        private class PointWork : Work
        {
            private Vector3 position { get; set; }
            public PointWork( float t, Vector3 pos, Color color) : base(t, color) {
                this.position = pos;
            }
            public override void draw()
            {
                base.draw();
                // A point is drawn as a sphere with a fixed radius of 1 world unit, whatever the
                // scale of the scene.
                Gizmos.DrawSphere(position, 1F);
            }
        }
        private class SphereWork : Work
        {
            private Vector3 position { get; set; }
            private float radius { get; set; }
            public SphereWork( float t, Vector3 pos, float _radius, Color color) : base(t, color)
            {
                this.position = pos;
                this.radius = _radius;
            }
            public override void draw()
            {
                base.draw();
                Gizmos.DrawSphere(position, radius);
            }
        }
        private class RectWork : Work
        {
            private Rect rect { get; set; }
            public RectWork(float t,  Color color, Rect _rect) : base(t, color)
            {
                this.rect = _rect;
            }
            public override void draw()
            {
                base.draw();
                // Rect carries only x and y, so the cube gets a fixed depth of 1 to stay visible.
                var size = new Vector3(rect.size.x, rect.size.y, 1F);
                Gizmos.DrawCube(rect.position, size);
            }
        }
        class Capsule2DWork : Work
        {
            private Capsule2D c { get; set; }
            public Capsule2DWork( float t, Color color, Capsule2D _c) : base(t, color)
            {
                this.c = _c;
            }
            public override void draw()
            {
                base.draw();
                // A capsule flagged as a sphere is drawn as one sphere at p0, and p1 is ignored.
                if (c.isSphere)
                {
                    Gizmos.DrawSphere(c.p0, c.radius);
                    return;
                }
                DrawCapsule(c);
            }
        }
        private class LineWork : Work
        {
            private Vector3 p0 { get; set; }
            private Vector3 p1 { get; set; }
            public LineWork(float t,  Vector3 _p0, Vector3 _p1, Color color) : base(t, color)
            {
                this.p0 = _p0;
                this.p1 = _p1;
            }
            public override void draw()
            {
                base.draw();
                Gizmos.DrawLine(p0, p1);
            }
        }
        private List<Work> works { get; set; } = new List<Work>();
        [SerializeField] public bool NoMPUse;
        [SerializeField] public bool DebugWeapon;
        [SerializeField] public int DebugLevel;
        [SerializeField] public bool RandomSeed;
        /// <summary>
        /// The default of -1 means no override. LateUpdate copies any value of 0 or more into
        /// GameManager every frame, which overrides changes made elsewhere.
        /// </summary>
        [SerializeField] public int ColorIndex = -1;
        /// <summary>
        /// Converts frame time into units of 60 fps frames: a frame of 1/60 s gives 1.0, and a
        /// frame of 1/30 s gives 2.0.
        /// </summary>
        float deltaTime => Time.deltaTime * 60F;
        public bool isNoDamage { get; set; }
        void LateUpdate()
        {
            if(ColorIndex >= 0)
            {
                GameManager.Instance.colorIndex = ColorIndex;
            }
        }
        /// <summary>
        /// Draws a sphere at each end plus two side lines, offset by the radius on either side of
        /// the p0→p1 axis. For example, with p0=(0,0), p1=(2,0) and radius 1, a0 is 0. If v0 is 0
        /// and v1 is 1, y is (0,1) and y2 is (0,-1). The side lines then run from (0,1) to (2,1)
        /// and from (0,-1) to (2,-1).
        /// </summary>
        static void DrawCapsule( Capsule2D c)
        {
            Gizmos.DrawSphere(c.p0, c.radius);
            Gizmos.DrawSphere(c.p1, c.radius);
            var dir = c.p1 - c.p0;
            var a0 = Mathf.Atan2(dir.y, dir.x);
            var v0 = a0.sin();
            var v1 = a0.cos();
            // y and y2 are equal and opposite, so the two lines sit symmetrically on both sides of
            // the axis.
            var y = new Vector2(-c.radius * v0, c.radius * v1);
            var y2 = new Vector2(c.radius * v0, -c.radius * v1);
            Gizmos.DrawLine(c.p0 + y, c.p1 + y);
            Gizmos.DrawLine(c.p0 + y2, c.p1 + y2);
        }


        public void drawPoint(Vector3 position,float timer = 0F, Color color = default)
        {
            
        }
        public void drawSphere( Vector3 position, float radius, float timer = 0F, Color color = default)
        {
            
        }
        public void drawLine( Vector3 p0, Vector3 p1, float timer = 0F, Color color = default)
        {
            
        }
        public void drawRect( Rect r, Color color, float timer = 0F)
        {
            
        }
        public void drawCapsule2D( Capsule2D c, Color color, float timer = 0F)
        {
            
        }
        void Update()
        {
        }
        void OnDrawGizmos()
        {
        }
    }
}
