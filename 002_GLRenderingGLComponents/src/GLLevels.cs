/*
 * Draws a row of equal-width bars whose heights follow each LevelDetail's Value. Assigning
 * LevelDetails subscribes to every item's ValueChanged and builds one child button per item; after
 * that, each Value change resizes that item's bar.
 */
using System;
using System.Collections.Generic;

namespace GLRendering.GLComponents
{
	public class LevelDetail
	{
		double _Value;

		public BitmapAndTexture Background { get; set; }

		public event EventHandler ValueChanged;

		public double Value
		{
			get
			{
				return _Value;
			}
			set
			{
				// ValueChanged is raised on every set, even when the value does not change.
				_Value = value;
				if (ValueChanged != null)
					ValueChanged(this, new EventArgs());
			}
		}

        public GL2DButton gllevel { get; set; }

        public int Index { get; set; }
	}

	public class GLLevels:GLTransparent
    {
		List<LevelDetail> _LevelDetails;

		public List<LevelDetail> LevelDetails{
			set{
                // Only the first assignment takes effect; later lists are ignored.
                if (_LevelDetails == null)
                {
                    _LevelDetails = value;
                    foreach (LevelDetail ld in _LevelDetails)
                    {
                        ld.ValueChanged += Ld_ValueChanged;
                    }
                    SetupLevels();
                }
			}
		}

        void Ld_ValueChanged(object sender, EventArgs e)
        {
            float width_perc = 1.0f / (float)_LevelDetails.Count;
			
            LevelDetail ld = sender as LevelDetail;
            // Bar Index takes column Index and Value as its height from y 0; e.g. 4 levels, Index
            // 2 and Value 0.3 give (0.5, 0, 0.25, 0.3).
            ld.gllevel.Destination = new System.Drawing.RectangleF(width_perc * ld.Index, 0, width_perc, (float)ld.Value);
        }

        public GLLevels(IMultiRender multirender):base(multirender)
        {
			PercentualProjection = 0f;

            EnableCulling = false;
            depthTestEnable = false;
            AlwaysOnTop = true;
        }

        public override bool Visible {
            get {
                return base.Visible;
            }
            set {
                base.Visible = value;
                visible = false;
            }
        }

        private void SetupLevels()
        {
            int index = 0;

            float width_perc = 1.0f / (float)_LevelDetails.Count;

			foreach(LevelDetail ld in _LevelDetails)
            {
                ld.gllevel = new GL2DButton(multirender);
                ld.gllevel.Initialize(ld.Background.width, ld.Background.height, 0);
                // Every bar starts at full height 1 until its Value is set.
                ld.gllevel.Destination = new System.Drawing.RectangleF(width_perc * index, 0, width_perc, 1);
                ld.gllevel.SetBitmatAndTexture(ld.Background, true);
                ld.Index = index;
                AddChild(ld.gllevel);
                index++;
            }
        }
    }
}
