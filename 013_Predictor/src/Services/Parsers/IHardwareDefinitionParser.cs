/*
 * Declares an asynchronous parser that turns file contents given as a string into a
 * HardwareDefinitionFile, with an optional callback that receives a DefinitionFileVersion.
 */
using Predictor.Models;
using Predictor.Models.Hardware;
using System;
using System.Threading.Tasks;

namespace Predictor.Services.Parsers
{
    public interface IHardwareDefinitionParser
    {
        Task<HardwareDefinitionFile> ParseAsync(string contents, Action<DefinitionFileVersion> revisionCheckPredicate = null);
    }
}
