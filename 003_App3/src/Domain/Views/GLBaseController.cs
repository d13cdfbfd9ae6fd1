/*
 * Base for GL views. It holds the IMultiRender the views draw through and resolves the utility,
 * OTK and color services from the MvvmCross container, caching each one on first use. It also
 * offers empty virtual lifecycle hooks for subclasses to override.
 */
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;
using System.Drawing;

namespace App3.Domain.Views
{
    public class GLBaseController : IGLView
    {
        protected IMultiRender multirender;

        public GLBaseController(IMultiRender multirender)
        {

            this.multirender = multirender;
        }
        public IMultiRender MultiRender
        {
            get { return multirender; }
            set { multirender = value; }
        }

        /// <summary>
        /// Null-safe, so subclasses can pass components that were never created.
        /// </summary>
        protected void RemoveFromMR(IGLBase gl)
        {
            gl?.RemoveFromMR();
        }

        private IUtilityDomain _UtilityDomain;
        public IUtilityDomain UtilityDomain
        {
            get
            {
                if (_UtilityDomain == null) _UtilityDomain = Mvx.IoCProvider.Resolve<IUtilityDomain>();
                return _UtilityDomain;
            }
        }

        private IOTK _OTK;
        public IOTK OTK
        {
            get
            {
                if (_OTK == null) _OTK = Mvx.IoCProvider.Resolve<IOTK>();
                return _OTK;
            }
        }

        private IColorFactory _ColorFactory;
        public IColorFactory ColorFactory
        {
            get
            {
                if (_ColorFactory == null) _ColorFactory = Mvx.IoCProvider.Resolve<IColorFactory>();
                return _ColorFactory;
            }
        }

        public virtual void DidLoad()
        {

        }


        public virtual void DidAppear()
        {

        }

        public virtual void WillAppear()
        {
        }


        public virtual void WillDisappear()
        {
        }
        /// <summary>
        /// Drops only the renderer reference; components a subclass added are not removed here.
        /// </summary>
        public virtual void Dispose()

        {
            multirender = null;

        }

        public void Rotated(Size ScreenSize)
        {

        }

        public Size ScreenSize { get; set; }


        /// <summary>
        /// When called through this delegate, Translate uses 10000 as maxlength if the caller omits
        /// it, because the default comes from the delegate's signature.
        /// </summary>
        protected delegate string TranslateFunc(string str, int maxlength = 10000);
        protected static TranslateFunc Translate = App3.Domain.sqlite.DBLanguageWrapper.Translate;
    }
}
