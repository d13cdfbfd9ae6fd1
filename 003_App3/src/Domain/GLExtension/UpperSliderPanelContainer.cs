using System.Collections.Generic;
using System.Drawing;
using GLRendering.GLComponents;

namespace App3.Domain.GLExtension
{
    /// <summary>
    /// The map's top panel: it shows one component at a time, filling the panel, and keeps a row
    /// of buttons under it, one per component, from the right. The panel itself draws nothing.
    /// </summary>
    public class UpperSliderPanelContainer : GL2DButton
    {
        List<UppedSideComponent> components = new List<UppedSideComponent>();

        public UpperSliderPanelContainer(IMultiRender multirender) : base(multirender)
        {
            visible = false;
        }

        /// <summary>
        /// Size of the buttons under the panel, square on screen, in the panel's own units.
        /// </summary>
        public SizeF ButtonSize => new SizeF(0.12f, 0.12f * WidthHeightRatio());

        public override RectangleF Destination
        {
            set
            {
                base.Destination = value;
                PlaceButtons();
            }
        }

        public UppedSideComponent AddComponent(string name, GL2DButton content, BitmapAndTexture up, BitmapAndTexture icon)
        {
            var component = new UppedSideComponent(name, content, up, icon, multirender);
            component.TouchClick += (s, e) =>
            {
                // Touched again, the component shown slides its content up out of sight, or back.
                if (component == Actual)
                    component.Select(!component.Content.Visible);
                else
                    SetComponent(component);
            };
            components.Add(component);
            AddChild(content);
            AddChild(component);
            PlaceButtons();
            SetComponent(Actual ?? component);
            return component;
        }

        public UppedSideComponent Actual { get; private set; }

        /// <summary>
        /// Shows the content of component and hides the others'.
        /// </summary>
        public void SetComponent(UppedSideComponent component)
        {
            if (component == null)
                return;
            Actual = component;
            foreach (var c in components)
                c.Select(c == component);
        }

        void PlaceButtons()
        {
            var size = ButtonSize;
            for (int k = 0; k < components.Count; k++)
                components[k].Destination = new RectangleF(1 - (k + 1) * size.Width * 8 / 7f, -8 / 7f * size.Height, size.Width, size.Height);
        }
    }

    /// <summary>
    /// One component of the top panel, as its button under the panel: its icon, or the up arrow
    /// while its content is shown.
    /// </summary>
    public class UppedSideComponent : GL2DButton
    {
        readonly BitmapAndTexture up, icon;

        public UppedSideComponent(string name, GL2DButton content, BitmapAndTexture up, BitmapAndTexture icon, IMultiRender multirender) : base(multirender)
        {
            Name = name;
            Content = content;
            this.up = up;
            this.icon = icon;
            Initialize(icon.width, icon.height, 0);
            SetBitmatAndTexture(icon);
        }

        public string Name { get; }

        public GL2DButton Content { get; }

        internal void Select(bool show)
        {
            Content.Visible = show;
            SetBitmatAndTexture(show ? up : icon);
        }
    }
}
