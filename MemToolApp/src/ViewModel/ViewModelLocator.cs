using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace MemToolApp.ViewModel
{
	/// <summary>
	/// This class contains static references to all the view models in the
	/// application and provides an entry point for the bindings.
	/// </summary>
	public class ViewModelLocator
	{
		/// <summary>
		/// Points ServiceLocator at SimpleIoc and registers each view model type. SimpleIoc hands
		/// back one shared instance per type, created on first request.
		/// </summary>
		public ViewModelLocator()
		{
			ServiceLocator.SetLocatorProvider( () => SimpleIoc.Default );

			SimpleIoc.Default.Register<MainViewModel>();
			SimpleIoc.Default.Register<ProgramViewModel>();
			SimpleIoc.Default.Register<GaugeViewModel>();
		}

		/// <summary>
		/// Every binding to this property gets the same MainViewModel instance.
		/// </summary>
		public MainViewModel MainViewModel
		{
			get
			{
				return  ServiceLocator.Current.GetInstance<MainViewModel>();
			}
		}

		public ProgramViewModel ProgramViewModel
		{
			get
			{
				return ServiceLocator.Current.GetInstance<ProgramViewModel>();
			}
		}

		public GaugeViewModel GaugeViewModel
		{
			get
			{
				return ServiceLocator.Current.GetInstance<GaugeViewModel>();
			}
		}

		public static void Cleanup()
		{
		}
	}
}
