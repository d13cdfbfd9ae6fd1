/*
 * Keeps camera state for subclasses: eye coordinates, rotation, translation and scaling vectors,
 * projection settings and a final view matrix, with vector and matrix work done through an IOTK
 * service. Subclasses supply RotoTranslate and the rule that limits any translation assigned
 * through TranslationView. Changing FinalView to a different matrix raises VIewChanged with the
 * camera as sender.
 */
using GLComponents.Models;
using MvvmCross;

namespace App3
{
    public abstract class CameraView
    {
        private IVector3 _RotationView;
        private IVector3 _TranslationView;
        private IVector3 _TranslationScaling;
        private IOTK _OTK;
        private IMatrix4 _FinalView;

        private float _EyeX;
        private float _EyeY;
        private float _EyeZ;
        
        /// <summary>
        /// Resolved from the MvvmCross IoC container on first read and then kept, so later calls
        /// reuse the same IOTK; the constructor's first use of FinalView already triggers this.
        /// </summary>
        public IOTK OTK
        {
            get
            {
                if (_OTK == null)
                    _OTK = Mvx.IoCProvider.Resolve<IOTK>();
                return _OTK;
            }
        }

        public IMatrix4 View_RotoTranslation { get; set; }


        public IMatrix4 FinalView
        {
            get
            {
                return this._FinalView;
            }
            set
            {
                // Assigning a matrix that OTK.Matrix4Equals judges equal changes nothing and
                // raises no event; during construction no handler can be attached yet.
                if (!this.OTK.Matrix4Equals(value, this._FinalView))
                {
                    this._FinalView = value;
                    // Copying the delegate first keeps a handler removed on another thread between
                    // the check and the call from causing a null invocation.
                    var h = this.VIewChanged;
                    if (h != null)
                        h(this);
                }
            }
        }

        public IVector3 RotationView
        {
            get
            {
                return this._RotationView;
            }
            set
            {
                this._RotationView = value;
            }
        }

        public IVector3 TranslationView
        {
            get
            {
                return this._TranslationView;
            }
            set
            {
                // Every assigned translation passes through the subclass's
                // CheckTranslationInsideLimits, and only its result is stored.
                this._TranslationView = this.CheckTranslationInsideLimits(value);
            }
        }

        public IVector3 TranslationScaling
        {
            get
            {
                return this._TranslationScaling;
            }
            set
            {
                this._TranslationScaling = value;
            }
        }

        public IVector3 Eye => this.OTK.CreateVector3(this.EyeX, this.EyeY, this.EyeZ);

        public float EyeX
        {
            get
            {
                return this._EyeX;
            }
            set
            {
                this._EyeX = value;
            }
        }

        public float EyeY
        {
            get
            {
                return this._EyeY;
            }
            set
            {
                this._EyeY = value;
            }
        }

        public float EyeZ
        {
            get
            {
                return this._EyeZ;
            }
            set
            {
                this._EyeZ = value;
            }
        }

        /// <summary>
        /// The eye becomes a point with w set to 1, so the translation part of the inverted
        /// View_RotoTranslation applies; while that matrix is still the identity from the
        /// constructor, the result is Eye with w 1.
        /// </summary>
        public IVector4 EyeTranslated => this.OTK.Transform(this.OTK.CreateVector4(this.EyeX, this.EyeY, this.EyeZ, 1), this.OTK.Invert(this.View_RotoTranslation));

        public CameraView()
        {
            this.FinalView = this.OTK.CreateIdentity4();
            this.View_RotoTranslation = this.OTK.CreateIdentity4();
        }

        public abstract void RotoTranslate();

        public float AngleZ { get; set; }

        public float FieldOfView { get; set; }

        public float DisplayRange { get; set; }

        public float Near { get; set; }

        public float Far { get; set; }

        public abstract IVector3 CheckTranslationInsideLimits(IVector3 newTranslation);

        public event EventLiteHandler VIewChanged;
    }
}
