using System;
using AutoMapper;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware
{
   public class DiskDefinitionViewModelConverter : ITypeConverter<DiskDefinition, BaseDiskDefinitionViewModel>
   {
      private readonly IMapper _mapper;

      /// <summary>
      /// Creates a new instance of the <see cref="DiskDefinitionViewModelConverter"/> class.
      /// </summary>
      /// <param name="mapper">An <see cref="IMapper"/> instance.</param>
      /// <exception cref="ArgumentNullException">
      /// <paramref name="mapper"/> is <c>null</c>.
      /// </exception>
      public DiskDefinitionViewModelConverter(IMapper mapper)
      {
         _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
      }

      public BaseDiskDefinitionViewModel Convert(DiskDefinition source, BaseDiskDefinitionViewModel destination, ResolutionContext context)
      {
         // A null source yields null rather than an empty view model.
         if(source == null) { return null; }

         // Maps to a concrete subtype, not the base, so the output carries the fields of the
         // matching disk kind.
         return source.Rotational
            ? _mapper.Map<RotationalDiskDefinitionViewModel>(source)
            : _mapper.Map<DiskDefinitionViewModel>(source);
      }
   }
}
