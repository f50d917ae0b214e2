using System.Runtime.CompilerServices;

// The admin module uses the internal configuration and licensing members of the rewriter.
[assembly: InternalsVisibleTo("branoRo.DNN.Modules.UrlMaster")]
