// Stand-in for the Revit API: the data of a shape-driven set of bars (a rebar, a container item or
// a bar of a reinforcement system): its curves, normal, type, hooks and layout, and the bar
// positions the layout gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    internal class BarSet
    {
        internal Document m_document;
        internal List<Curve> m_curves = new List<Curve>();
        internal XYZ m_normal = XYZ.BasisZ;
        internal ElementId m_typeId = ElementId.InvalidElementId;
        internal ElementId m_shapeId = ElementId.InvalidElementId;
        internal RebarStyle m_style = RebarStyle.Standard;
        internal ElementId[] m_hookTypeIds = { ElementId.InvalidElementId, ElementId.InvalidElementId };
        internal RebarHookOrientation[] m_hookOrientations = { RebarHookOrientation.Left, RebarHookOrientation.Left };

        internal RebarLayoutRule m_rule = RebarLayoutRule.Single;
        internal int m_number = 1;
        internal double m_spacing;
        internal double m_arrayLength;
        internal bool m_barsOnNormalSide = true;
        internal bool m_includeFirst = true;
        internal bool m_includeLast = true;
        private readonly HashSet<string> m_hidden = new HashSet<string>();

        internal void copy(BarSet other)
        {
            m_document = other.m_document;
            m_curves = other.m_curves.ToList();
            m_normal = other.m_normal;
            m_typeId = other.m_typeId;
            m_shapeId = other.m_shapeId;
            m_style = other.m_style;
            m_hookTypeIds = (ElementId[])other.m_hookTypeIds.Clone();
            m_hookOrientations = (RebarHookOrientation[])other.m_hookOrientations.Clone();
            m_rule = other.m_rule;
            m_number = other.m_number;
            m_spacing = other.m_spacing;
            m_arrayLength = other.m_arrayLength;
            m_barsOnNormalSide = other.m_barsOnNormalSide;
            m_includeFirst = other.m_includeFirst;
            m_includeLast = other.m_includeLast;
        }

        internal RebarBarType BarType => m_document?.GetElement(m_typeId) as RebarBarType;

        internal double BarDiameter => BarType?.BarDiameter ?? 0;

        internal void setLayout(RebarLayoutRule rule, int number, double spacing, double arrayLength, bool barsOnNormalSide, bool includeFirst, bool includeLast)
        {
            if (rule != RebarLayoutRule.Single && (number < 0 || spacing < 0 || arrayLength < 0))
            {
                throw new ArgumentException("The layout needs positive values.");
            }
            m_rule = rule;
            m_barsOnNormalSide = barsOnNormalSide;
            m_includeFirst = includeFirst;
            m_includeLast = includeLast;
            switch (rule)
            {
                case RebarLayoutRule.Single:
                    m_number = 1;
                    m_spacing = 0;
                    m_arrayLength = 0;
                    m_includeFirst = m_includeLast = true;
                    break;
                case RebarLayoutRule.FixedNumber:
                    m_number = Math.Max(number, 1);
                    m_arrayLength = arrayLength;
                    m_spacing = m_number > 1 ? arrayLength / (m_number - 1) : 0;
                    break;
                case RebarLayoutRule.MaximumSpacing:
                    m_spacing = spacing;
                    m_arrayLength = arrayLength;
                    m_number = spacing > 0 ? (int)Math.Ceiling(arrayLength / spacing - 1e-9) + 1 : 1;
                    break;
                case RebarLayoutRule.MinimumClearSpacing:
                    m_spacing = spacing;
                    m_arrayLength = arrayLength;
                    m_number = (int)Math.Floor(arrayLength / (spacing + BarDiameter) + 1e-9) + 1;
                    break;
                case RebarLayoutRule.NumberWithSpacing:
                    m_number = Math.Max(number, 1);
                    m_spacing = spacing;
                    m_arrayLength = (m_number - 1) * spacing;
                    break;
            }
        }

        /// <summary>The distance between two neighbouring positions.</summary>
        internal double Step => m_number > 1 ? m_arrayLength / (m_number - 1) : 0;

        internal int NumberOfBarPositions => m_number;

        internal int Quantity => m_rule == RebarLayoutRule.Single ? 1 : m_number - (m_includeFirst ? 0 : 1) - (m_includeLast ? 0 : 1);

        internal bool DoesBarExistAtPosition(int index) =>
            index >= 0 && index < m_number && (index != 0 || m_includeFirst) && (index != m_number - 1 || m_includeLast);

        internal Transform GetBarPositionTransform(int index)
        {
            if (index < 0 || index >= Math.Max(m_number, 1))
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return Transform.CreateTranslation(m_normal.Normalize() * ((m_barsOnNormalSide ? 1 : -1) * Step * index));
        }

        internal IList<Curve> GetCenterlineCurves(int index)
        {
            var xform = GetBarPositionTransform(index);
            return m_curves.Select(cv => index == 0 ? cv.Clone() : cv.CreateTransformed(xform)).ToList();
        }

        /// <summary>A line from the start of the first bar along the normal, as long as the array.</summary>
        internal Line GetDistributionPath()
        {
            var start = m_curves.First().GetEndPoint(0);
            var length = m_arrayLength > 0 ? m_arrayLength : 1.0;
            return Line.CreateBound(start, start + m_normal.Normalize() * ((m_barsOnNormalSide ? 1 : -1) * length));
        }

        /// <summary>
        /// Only the stored curves are summed, so hook lengths are left out, whereas Revit counts a
        /// bar's hooks in its total length.
        /// </summary>
        internal double TotalLength => m_curves.Sum(cv => cv.Length) * Quantity;

        internal double Volume => TotalLength * Math.PI * BarDiameter * BarDiameter / 4;

        internal RebarBendData GetBendData()
        {
            var type = BarType;
            var bend = type == null ? 0 : (m_style == RebarStyle.Standard ? type.StandardBendDiameter : type.StirrupTieBendDiameter);
            return new RebarBendData { BarDiameter = BarDiameter, BendRadius = bend / 2, HookBendRadius = bend / 2 };
        }

        internal bool IsBarHidden(View view, int index) => m_hidden.Contains(key(view, index));

        internal void SetBarHiddenStatus(View view, int index, bool hide)
        {
            if (hide)
            {
                m_hidden.Add(key(view, index));
            }
            else
            {
                m_hidden.Remove(key(view, index));
            }
        }

        private static string key(View view, int index) => $"{view?.GetHashCode() ?? 0}:{index}";
    }
}
