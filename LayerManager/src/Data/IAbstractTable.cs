/*
 * Filter comparison functions and AND/OR combiners, plus the minimal row contract: a table creates
 * an abstract row, adds it and removes it.
 */
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace LayerManager.Data {
    public enum FilterFunction {
        Equal,
        NotEqual,
        GreaterThan,
        SmallerThan,
        GreaterEqualThan,
        SmallerEqualThan,
        Contains,
        ContainsNot,
    }
    public enum FilterOperand {
        AND, OR
    }

    public interface IAbstractTable {
        AbstractRow NewAbstractRow();
        void AddAbstractRow(AbstractRow row);
        void RemoveRow(AbstractRow row);
    }
}
