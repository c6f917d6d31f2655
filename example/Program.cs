// Does the host's part: starts the package on the stand-in host, adds the rule NAME SOURCE DESTINATION
// when given, then prints the back-office section aliases and the first page of rules as JSON.
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using RedirectionManager.Core.Models;
using RedirectionManager.Core.Services;
using Umbraco.Cms.Core.Sections;
using Umbraco.Cms.Infrastructure;

var provider = StandInHost.Start(StandInHost.ConnectionString, typeof(IRedirectService).Assembly);
var redirects = provider.GetRequiredService<IRedirectService>();
if (args.Length == 3)
{
    redirects.Insert(new Redirect { Name = args[0], Source = args[1], Destination = args[2] });
}

Console.WriteLine(JsonConvert.SerializeObject(provider.GetRequiredService<SectionCollection>().Select(s => s.Alias)));
Console.WriteLine(JsonConvert.SerializeObject(redirects.GetByPage(1), Formatting.Indented));
