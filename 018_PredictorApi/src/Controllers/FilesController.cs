/*
 * Accepts a multipart file upload and stores it under a fixed file name in the location served by
 * the injected file provider. If a file of that name already exists, it is first moved aside with
 * a .bak suffix. The upload is then copied into a newly created file at the same physical path.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Extensions.FileSystem.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
  [Authorize(Policy = "Plans Api Policy")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("multipart/form-data")]
  public class FilesController : BaseApiController
  {
    private readonly IFileProvider _fileProvider;
    private readonly IFile _file;
    /// <summary>
    /// Every upload is written to this one fixed name, whatever the uploaded file's own name is.
    /// </summary>
    private const string HardwareDefinitionFileName = "tq.tqm";

    protected override ILogger Logger { get; }

    public FilesController(
      IFileProvider fileProvider,
      IFile file,
      ILoggerFactory loggerFactory
    ) : base(loggerFactory)
    {
      _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
      _file = file ?? throw new ArgumentNullException(nameof(file));
      Logger = loggerFactory.CreateLogger<FilesController>();
    }

    [Authorize(Policy = "EditHardware")]
    [HttpPost]
    [Route("Config/[controller]", Name = "Predictor.UploadFile")]
    [ProducesResponseType(typeof(void), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    [Consumes("multipart/form-data")]
    public async Task<IActionResult> UploadFile(IFormFile file)
    {
      try
      {
        // A null or zero-length upload is rejected with 400 before any existing file is touched.
        if (file is null || file.Length == 0)
          return BadRequest("Missing or empty file.");

        var fileInfo = _fileProvider.GetFileInfo(HardwareDefinitionFileName);
        // GetFileInfo returns an info object even for an absent file, so Exists decides whether
        // the backup move is needed. The same physical path is reused below for the new file.
        if (fileInfo.Exists)
          _file.Move(fileInfo.PhysicalPath, fileInfo.PhysicalPath + ".bak", true);

        using (var stream = CreateStream(fileInfo.PhysicalPath, FileMode.Create))
        {
          await file.CopyToAsync(stream);
        }

        return Ok();
      }
      catch (Exception error)
      {
        return ServerError($"Failed to upload file '{file?.FileName}'.", error);
      }
    }

    /// <summary>
    /// This is virtual so a subclass can supply a different stream. FileMode.Create makes a new
    /// file or truncates an existing one.
    /// </summary>
    protected virtual Stream CreateStream(string filePath, FileMode mode) => new FileStream(filePath, mode);
  }
}
