/*
 * Query parameters for paging, searching and filtering a health-system listing. Page and PageSize
 * are limited to 1–1000, and Page defaults to 1.
 */
using Core.Attributes;
using Hre.Models;
using Shared.Api.Controllers.Query;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Hre.Api.Controllers.Query
{
	public class GetHealthSystemsParameters : IPagedParameters
	{
        [Core.Attributes.Range(1, 1000)]
        public int Page { get; set; } = 1;

		[Core.Attributes.Range(1, 1000)]
		public int? PageSize { get; set; }

		public string SearchQuery { get; set; }
		
		/// <summary>
		/// Bound from one comma-separated value, such as "a,b", into a collection of HealthType.
		/// </summary>
		[CommaSeparated]
		public ICollection<HealthType> TypeFilter { get; set; }
	}
}
