// Namespaces the files import of which they use nothing that is built.
namespace WpfSetup.Model.Helpers { }
namespace WpfSetup.Model.Setings { }
namespace WpfSetup.Controller.TimerEvents { }
namespace WpfSetup.ViewModel { }
namespace WpfSetup.Properties { }
namespace WpfSetup.Model.Products.Msi.Client { }
namespace WpfSetup.Model.Products.Msi.Server { }
