/*
 * Supplies a fixed display value for a data display context: the text "InSight - ", with nothing
 * appended after the dash.
 */
using Evratra.Secretary.Common;
using System;
namespace Evratra.Secretary.App { [Serializable]
class InSightDisplayContext : IDataDisplayContext
{
        public InSightDisplayContext()
        {
        }

        public object Display
        {
            get
            {
                
                return string.Format("InSight - ");
            }
        }
}
}
