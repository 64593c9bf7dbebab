/*
 * Gets a property's name from a lambda such as () => Title, e.g. for change notifications.
 */
using System;
using System.Linq.Expressions;

namespace Sytemex.Converter.UI.ViewModel
{
    public static class SymbolHelpers
    {
        public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            // For a body that is not a member access, this is null and the next line throws.
            var memberExpression = propertyExpression.Body as MemberExpression;
            return memberExpression.Member.Name;
        }
    }
}
