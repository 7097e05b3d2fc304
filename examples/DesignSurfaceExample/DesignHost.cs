using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using App.Data;

namespace DesignSurfaceExample
{
	/// <summary>
	/// What an IDE does for a designed form, on Mono's DesignSurface: loads and saves the form as
	/// code (CodeDomDesignerLoader) with its resources, adds components as its toolbox does, and
	/// resolves the design-time types that the components name by string in assembly
	/// "C1.Data.Design" to the library's assembly, which declares them.
	/// </summary>
	public class DesignHost : CodeDomDesignerLoader, ITypeResolutionService, IResourceService, IDesignerEventService
	{
		/// <summary>The open documents.</summary>
		private static ArrayList documents = new ArrayList();

		static DesignHost()
		{
			// Mono's designer host looks designers up with Type.GetType alone, so the assembly name
			// is mapped for the whole process, as the IDE's type resolution maps it.
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs e)
			{
				return new AssemblyName(e.Name).Name == "C1.Data.Design" ? typeof(C1SchemaDef).Assembly : null;
			};
		}

		public readonly DesignSurface Surface;
		public readonly IDesignerHost Host;
		/// <summary>The form's code, as last saved.</summary>
		public CodeCompileUnit Code;
		/// <summary>The form's resources (a .resx), as last saved.</summary>
		public string Resources = "";
		private ResXResourceWriter writer;
		private StringWriter written;

		/// <summary>A new form, or the one saved as code and resources.</summary>
		public DesignHost(CodeCompileUnit code, string resources)
		{
			Code = code;
			Resources = resources;
			if (Code == null)
			{
				CodeTypeDeclaration form = new CodeTypeDeclaration("Form1");
				form.BaseTypes.Add(typeof(Form));
				CodeMemberMethod initialize = new CodeMemberMethod();
				initialize.Name = "InitializeComponent";
				form.Members.Add(initialize);
				CodeNamespace ns = new CodeNamespace("Designed");
				ns.Types.Add(form);
				Code = new CodeCompileUnit();
				Code.Namespaces.Add(ns);
			}
			ServiceContainer services = new ServiceContainer();
			services.AddService(typeof(IResourceService), this);
			services.AddService(typeof(IDesignerEventService), this);
			Surface = new DesignSurface(services);
			Surface.BeginLoad(this);
			Host = (IDesignerHost) Surface.GetService(typeof(IDesignerHost));
			documents.Add(Host);
		}

		public DesignHost() : this(null, "")
		{
		}

		public Form Form
		{
			get { return (Form) Host.RootComponent; }
		}

		/// <summary>Closes the document.</summary>
		public void Close()
		{
			documents.Remove(Host);
			Surface.Dispose();
		}

		/// <summary>Adds a component as the toolbox does, so its designer sets its defaults.</summary>
		public T Add<T>() where T : IComponent
		{
			return (T) new ToolboxItem(typeof(T)).CreateComponents(Host, new Hashtable())[0];
		}

		/// <summary>Writes the form back to code and resources.</summary>
		public void Save()
		{
			written = new StringWriter();
			writer = new ResXResourceWriter(written);
			Flush();
			writer.Close();
			Resources = written.ToString();
			writer = null;
		}

		/// <summary>The form's code in C#.</summary>
		public string CSharp()
		{
			StringWriter text = new StringWriter();
			CodeDomProvider.GenerateCodeFromCompileUnit(Code, text, new CodeGeneratorOptions());
			return text.ToString();
		}

		protected override void PerformLoad(IDesignerSerializationManager manager)
		{
			// The code reads its resources through a local named "resources".
			manager.ResolveName += delegate(object sender, ResolveNameEventArgs e)
			{
				if (e.Name == "resources")
					e.Value = new ResXManager(Resources);
			};
			base.PerformLoad(manager);
		}

		protected override CodeDomProvider CodeDomProvider
		{
			get { return new Microsoft.CSharp.CSharpCodeProvider(); }
		}

		protected override ITypeResolutionService TypeResolutionService
		{
			get { return this; }
		}

		protected override CodeCompileUnit Parse()
		{
			return Code;
		}

		protected override void Write(CodeCompileUnit unit)
		{
			Code = unit;
		}

		// IResourceService: the resources of the form, in the invariant culture.
		public IResourceReader GetResourceReader(CultureInfo info)
		{
			return new ResXResourceReader(new StringReader(Resources));
		}

		public IResourceWriter GetResourceWriter(CultureInfo info)
		{
			return writer;
		}

		// IDesignerEventService: the open documents, where a C1SchemaRef looks for its C1SchemaDef
		// (Mono's DesignSurfaceManager keeps no list of them).
		public DesignerCollection Designers
		{
			get { return new DesignerCollection(documents); }
		}

		public IDesignerHost ActiveDesigner
		{
			get { return Host; }
		}

		public event ActiveDesignerEventHandler ActiveDesignerChanged { add {} remove {} }
		public event DesignerEventHandler DesignerCreated { add {} remove {} }
		public event DesignerEventHandler DesignerDisposed { add {} remove {} }
		public event EventHandler SelectionChanged { add {} remove {} }

		/// <summary>A resource manager over a .resx, as the compiled form gets one over its embedded resources.</summary>
		private class ResXManager : ResourceManager
		{
			private string resx;

			public ResXManager(string resx)
			{
				this.resx = resx;
			}

			protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
			{
				return new ResourceSet(new ResXResourceReader(new StringReader(resx)));
			}
		}

		// ITypeResolutionService: names written in the code (e.g. "App.Data.C1DataSet") are
		// looked up in the assemblies the program has loaded, as an IDE looks in the project's references.
		public Type GetType(string name, bool throwOnError, bool ignoreCase)
		{
			Type type = Type.GetType(name, false, ignoreCase);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (type == null)
					type = assembly.GetType(name, false, ignoreCase);
			if (type == null && throwOnError)
				throw new TypeLoadException(name);
			return type;
		}

		public Type GetType(string name, bool throwOnError)
		{
			return GetType(name, throwOnError, false);
		}

		public Type GetType(string name)
		{
			return GetType(name, false, false);
		}

		public Assembly GetAssembly(AssemblyName name, bool throwOnError)
		{
			return Assembly.Load(name);
		}

		public Assembly GetAssembly(AssemblyName name)
		{
			return Assembly.Load(name);
		}

		public string GetPathOfAssembly(AssemblyName name)
		{
			return GetAssembly(name).Location;
		}

		public void ReferenceAssembly(AssemblyName name)
		{
		}
	}
}
