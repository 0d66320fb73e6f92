/*
 * Base for named list filters: subclasses must filter whole lists, and the per-item Filter returns
 * false unless overridden.
 */
using MisaNor.Core.Models.Common;
using System.Collections.Generic;

namespace MisaNor.Core.Filter
{
    public abstract class BaseFilter<T>
    {
        public abstract string Name { get; }

        public abstract List<T> Filter(List<T> list);

        public virtual bool Filter(T item) => false;
    }
}
