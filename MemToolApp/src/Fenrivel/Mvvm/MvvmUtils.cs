/*
 * Runs an action on the WPF UI thread. It runs inline when there is no Application or when the
 * caller is already on that thread. Otherwise it goes through Dispatcher.Invoke, which blocks the
 * caller until the action returns.
 */
using System;
using System.Windows;

namespace Fenrivel.Mvvm
{
  /// <summary>
  /// MVVM模式基础支持类
  /// </summary>
  public class MvvmUtils
  {
    /// <summary>
    /// 调用函数(如果当前线程是UI线程,则同步执行该函数;否则,异步或排队挂到UI线程上执行该函数)
    /// </summary>
    /// <param name="cmd"></param>
    public static void Invoke(Action cmd)
    {
      Application app = Application.Current;
      if (app == null || app.Dispatcher.CheckAccess())
      {
        cmd();
      }
      else
      {
        app.Dispatcher.Invoke(cmd);
      }
    }

  }
}
