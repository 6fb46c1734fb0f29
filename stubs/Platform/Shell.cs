// Stand-in for ReSharper's shell and solution model: it creates the components of the loaded
// assemblies, opens and closes a solution, and hands out its components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;
using JetBrains.Util;

namespace JetBrains.Application
{
  public sealed class Shell : IDisposable
  {
    private static Shell _instance;
    private readonly List<IComponent> _components = new List<IComponent>();

    private Shell(IEnumerable<Assembly> assemblies)
    {
      Assemblies = new[] { typeof(Shell).Assembly }.Concat(assemblies).Distinct().ToList();
    }

    public static Shell Instance
    {
      get
      {
        if (_instance == null)
          throw new InvalidOperationException("The shell has not been started.");
        return _instance;
      }
    }

    /// <summary>The platform's assembly and the plug-ins' ones, whose components the shell and solutions create.</summary>
    public IList<Assembly> Assemblies { get; private set; }

    /// <summary>Creates the shell components of the platform and of the given plug-in assemblies, then calls Init on each.</summary>
    public static Shell Start(params Assembly[] pluginAssemblies)
    {
      if (_instance != null)
        _instance.Dispose();
      _instance = new Shell(pluginAssemblies);
      _instance._components.AddRange(_instance.CreateComponents<ShellComponentImplementationAttribute>());
      foreach (var component in _instance._components)
        component.Init();
      return _instance;
    }

    public T GetComponent<T>() where T : class
    {
      return _components.OfType<T>().FirstOrDefault();
    }

    public IEnumerable<IComponent> GetInitializedComponentsInStableOrder()
    {
      return _components.ToList();
    }

    public void Dispose()
    {
      var solutionManager = GetComponent<SolutionManager>();
      if (solutionManager != null)
        solutionManager.CloseSolution();
      for (var index = _components.Count - 1; index >= 0; index--)
        _components[index].Dispose();
      _components.Clear();
      if (_instance == this)
        _instance = null;
    }

    internal IEnumerable<IComponent> CreateComponents<TAttribute>(params object[] arguments) where TAttribute : Attribute
    {
      var types = Assemblies.SelectMany(a => a.GetTypes().Where(t => t.IsDefined(typeof(TAttribute), false)).OrderBy(t => t.FullName));
      foreach (var type in types)
      {
        var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
          .First(c => c.GetParameters().All(p => arguments.Any(p.ParameterType.IsInstanceOfType)));
        var values = constructor.GetParameters().Select(p => arguments.First(p.ParameterType.IsInstanceOfType)).ToArray();
        yield return (IComponent)constructor.Invoke(values);
      }
    }
  }
}

namespace JetBrains.ProjectModel
{
  public interface ISolution
  {
    string Name { get; }

    FileSystemPath SolutionFilePath { get; }

    T GetComponent<T>() where T : class;
  }

  public interface ISolutionComponent : IComponent
  {
    void AfterSolutionOpened();

    void BeforeSolutionClosed();
  }

  /// <summary>Opens one solution at a time.</summary>
  [ShellComponentImplementation]
  public sealed class SolutionManager : IShellComponent
  {
    public static SolutionManager Instance
    {
      get { return Application.Shell.Instance.GetComponent<SolutionManager>(); }
    }

    public ISolution CurrentSolution { get; private set; }

    public ISolution OpenSolution(string solutionFilePath)
    {
      CloseSolution();
      var solution = new Impl.SolutionBase(new FileSystemPath(solutionFilePath));
      CurrentSolution = solution;
      solution.Open();
      return solution;
    }

    public void CloseSolution()
    {
      var solution = CurrentSolution as Impl.SolutionBase;
      if (solution == null)
        return;
      solution.Close();
      CurrentSolution = null;
    }

    public void Init()
    {
    }

    public void Dispose()
    {
      CloseSolution();
    }
  }
}

namespace JetBrains.ProjectModel.Impl
{
  public class SolutionBase : ISolution
  {
    private readonly List<IComponent> _components = new List<IComponent>();

    public SolutionBase(FileSystemPath solutionFilePath)
    {
      SolutionFilePath = solutionFilePath;
    }

    public string Name
    {
      get { return SolutionFilePath.NameWithoutExtension; }
    }

    public FileSystemPath SolutionFilePath { get; private set; }

    public T GetComponent<T>() where T : class
    {
      return _components.OfType<T>().FirstOrDefault();
    }

    public IEnumerable<IComponent> GetInitializedComponentsInStableOrder()
    {
      return _components.ToList();
    }

    /// <summary>Creates the solution components, calls Init on each, then AfterSolutionOpened.</summary>
    internal void Open()
    {
      _components.AddRange(Application.Shell.Instance.CreateComponents<ComponentModel.SolutionComponentImplementationAttribute>(this));
      foreach (var component in _components)
        component.Init();
      foreach (var component in _components.OfType<ISolutionComponent>())
        component.AfterSolutionOpened();
    }

    internal void Close()
    {
      foreach (var component in _components.OfType<ISolutionComponent>())
        component.BeforeSolutionClosed();
      for (var index = _components.Count - 1; index >= 0; index--)
        _components[index].Dispose();
      _components.Clear();
    }
  }
}
