/*
 * Base for data sources; subclasses supply Clone, which factories use for copies.
 */
using System;

namespace DAL
{
	public abstract class DataSource : ICloneable
	{
		public abstract object Clone();
	}
}
