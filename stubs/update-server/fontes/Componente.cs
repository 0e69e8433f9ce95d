// Substituto de um componente do GIS (MIROVANConceito.DLL, MIROVANPrint.DLL, GWAux.dll, ...):
// assembly vazia compilada pelo gerar.py com `mcs -target:library`, só para o ActualizadorGis
// poder copiar, registar e mostrar/comparar as versões dos ficheiros. Versao.cs (gerado) define
// Componente.Nome e Componente.Versao.
using System.Reflection;

[assembly: AssemblyTitle(Componente.Nome)]
[assembly: AssemblyDescription("Substituto de " + Componente.Nome + " para testes do ActualizadorGis")]
[assembly: AssemblyCompany("MIROVAN")]
[assembly: AssemblyProduct("GIS")]
[assembly: AssemblyVersion(Componente.Versao)]
[assembly: AssemblyFileVersion(Componente.Versao)]
[assembly: AssemblyInformationalVersion(Componente.Versao)]

internal static partial class Componente
{
}
