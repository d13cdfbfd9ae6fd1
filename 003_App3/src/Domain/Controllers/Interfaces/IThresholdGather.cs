/*
 * Supplies a minimum and a maximum float value for a given point.
 */
using App3.Serializable;
using System.Drawing;

namespace App3.Domain.Controllers.Interfaces
{
    public interface IThresholdGather
    {
        float GetMinimum(PointF point);
        float GetMaximum(PointF point);
    }
}
