/*
 * Base view model for one PLC interface entry wrapping its PLCInterfaceData. The generic subclass
 * adds ReferenceType, the device kind whose limits concrete editors read.
 */
using System;
using Dravavik.Common.Models.PLC;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels.UserSettings
{
    public class PLCInterfaceVm : LocaleVm, ICloneable, IEquatable<PLCInterfaceVm>
    {
        #region Data Members

        private PLCInterfaceData _plcInterface;

        public PLCInterfaceData PLCInterface
        {
            get => _plcInterface;
            set => SetProperty(ref _plcInterface, value);
        }

        #endregion

        #region Implementation

        public virtual object Clone()
        {
            // A shallow copy, so the clone shares the same PLCInterface object.
            return (PLCInterfaceVm)MemberwiseClone();
        }

        /// <summary>
        /// A null argument counts as equal. Otherwise the result comes from
        /// PLCInterfaceData.Equals. Subclasses override this.
        /// </summary>
        public virtual bool Equals(PLCInterfaceVm other)
        {
            if (other == null)
            {
                return true;
            }

            return PLCInterface.Equals(other.PLCInterface);
        }

        public virtual bool Validate()
        {
            // The base type accepts any entry, and subclasses add their own checks.
            return true;
        }

        #endregion
    }

    public class PLCInterfaceVm<T> : PLCInterfaceVm where T : PLCInterfaceType
    {
        public T ReferenceType { get; set; }
    }
}
