/*
 * Provides list and sequence helpers plus equality and ordering comparers for Revit elements,
 * element ids, doubles and curves. Elements and ids match by their integer id value. The two
 * double comparers treat values within a stored tolerance as equal, and curves match when their
 * midpoints coincide within tolerance.
 */
using System;

namespace BrareRio.Revit.ExtensionMethods
{
  using System.Collections.Generic;

  using Autodesk.Revit.DB;

  using BrareRio.Revit.Geometry;

  using SC = BrareRio.Utils.Math;
  
  public static class ExtensionMethods
  {
    /// <summary>
    /// Exchanges the two entries in place; an index outside the list throws before anything is
    /// written.
    /// </summary>
    public static void Swap<T>(this List<T> list, int index1, int index2)
    {
      var temp = list[index1];
      list[index1] = list[index2];
      list[index2] = temp;
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      if (action == null)
      {
        throw new ArgumentNullException("action");
      }

      // Runs the action eagerly, in enumeration order.
      foreach (var item in source)
      {
        action(item);
      }
    }
  }

  public class ElementEqualityComparer : IEqualityComparer<Element>
  {
    public bool Equals(Element a, Element b)
    {
      // Two different Element objects with the same id number count as equal.
      return a.Id.IntegerValue == b.Id.IntegerValue;
    }

    public int GetHashCode(Element elem)
    {
      return elem.Id.IntegerValue.GetHashCode();
    }
  }

  public class ElementIdEqualityComparer : IEqualityComparer<ElementId>
  {
    public bool Equals(ElementId a, ElementId b)
    {
      return (a.IntegerValue == b.IntegerValue);
    }

    public int GetHashCode(ElementId id)
    {
      return id.IntegerValue.GetHashCode();
    }
  }

  /// <summary>
  /// Tolerance comparer; the stored m_tol is passed on to isGreater and isLess.
  /// </summary>
  public class DoubleComparer : IComparer<double>
  {
    private double m_tol;

    public DoubleComparer(double tol = 1e-08)
    {
      m_tol = tol;
    }

    public int Compare(double a, double b)
    {
      // Values within m_tol of each other fall through to 0.
      if (SC.isGreater(a, b, m_tol))
      {
        return 1;
      }
      else if (SC.isLess(a, b, m_tol))
      {
        return -1;
      }

      return 0;
    }
  }

  public class DoubleEqualityComparer : IEqualityComparer<double>
  {
    private double m_tol;

    public DoubleEqualityComparer(double tol = 0.0001)
    {
      m_tol = tol;
    }

    public bool Equals(double a, double b)
    {
      return SC.isEqual(a, b, m_tol);
    }

    public int GetHashCode(double val)
    {
      long hash;
      try
      {
        // Maps the value onto a grid of step m_tol, e.g. 0.00026 with tolerance 0.0001 gives
        // round(2.6) = 3; checked makes a quotient beyond the long range throw.
        hash = checked((long)(Math.Round(val / m_tol, 0)));
      }
      catch (OverflowException ex)
      {
        Application.Instance.logError("CurveStationcomparer.mapToGrid() caued an overflow.", ex);
        hash = long.MaxValue;
      }

      return (int)hash;
    }
  }

  public class CurveMidPointEqualityComparer : IEqualityComparer<Curve>
  {
    private double m_tol;

    public CurveMidPointEqualityComparer(double tol = 1e-08)
    {
      m_tol = tol;
    }

    public bool Equals(Curve a, Curve b)
    {
      // Normalized parameter 0.5 is the middle of each curve's parameter range, so curves with
      // different ends can still match.
      return (a.Evaluate(0.5, true)).IsAlmostEqualTo(b.Evaluate(0.5, true), m_tol);
    }

    public int GetHashCode(Curve val)
    {
      // Tolerance-based equality cannot be bucketed safely, so all curves share one hash.
      return 0;
    }
  }
 }
