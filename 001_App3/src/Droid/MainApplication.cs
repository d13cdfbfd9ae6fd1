global using Bitmap = Android.Graphics.Bitmap;
using System;
using Android.App;
using Android.Runtime;
using App3.Domain;
using App3.Domain.Intefaces;
using App3.Droid.Background;
using App3.Droid.Background.TeamLocation;
using App3.Domain.Team;
using App3.Droid.GLExtension;
using App3.Droid.ProductsManager;
using App3.GLModels;
using App3.sqlite;
using GLComponents.Interfaces;
using GLComponents.Models;
using GLRendering.GLComponents.Interfaces;
using MvvmCross;

namespace App3.Droid
{
    /// <summary>
    /// The app's start: before the first screen, each service that the code resolves is registered
    /// with its implementation, as a singleton made on first use.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            var ioc = Mvx.IoCProvider;
            ioc.LazyConstructAndRegisterSingleton<IOTK, DroidOTK>();
            ioc.LazyConstructAndRegisterSingleton<IColorFactory, DroidColorFactory>();
            ioc.LazyConstructAndRegisterSingleton<IGLShaderHelper, GLShaderHelper>();
            ioc.LazyConstructAndRegisterSingleton<IUtilityDomain, UtilityDomain>();
            ioc.LazyConstructAndRegisterSingleton<IGLGraphDomain, GLGraphDomain>();
            ioc.LazyConstructAndRegisterSingleton<IColorSliderBitmapFactory, ColorSliderBitmapFactory>();
            ioc.LazyConstructAndRegisterSingleton<IPathTextureCreator, PathTextureCreator>();
            ioc.LazyConstructAndRegisterSingleton<IDeviceUtility, DroidDeviceUtility>();
            ioc.LazyConstructAndRegisterSingleton<IDBExecutor, DBExecutorSqlite>();
            ioc.LazyConstructAndRegisterSingleton<IEncryption, Encryption>();
            ioc.LazyConstructAndRegisterSingleton<ILocationManager, DroidLocationManager>();
            ioc.LazyConstructAndRegisterSingleton<IProductManager, DroidProductManager>();
            ioc.LazyConstructAndRegisterSingleton<IRouteMonitoring, RouteMonitoringClient>();
            ioc.LazyConstructAndRegisterSingleton<ITeamLocationService, TeamLocationService>();
        }
    }
}
