/*
 * Runs TasqueListGenerica and TasqueListGenericaShowAllErrors over small child lists to pin down
 * how child results combine. A failure stops the list unless it is marked tolerated or the list
 * runs in test mode. An empty list, or one with only disabled children, reports NaoExecutado.
 * ShowAllErrors keeps running and fails at the end. The tests also check that AfterActionExecute
 * from nested children reaches the root with each level, and that the HTML report escapes names
 * and marks errors.
 */
using System.IO;
using GWCommonNET;
using Xunit;

namespace ActualizadorGis.Tests
{
    /// <summary>
    /// Como as listas de tasques combinam os resultados dos filhos. Um filho que falha é uma cópia
    /// de um ficheiro que não existe; um que corre bem é um aviso.
    /// </summary>
    public class TasqueListGenericaTests
    {
        private static ITasque Falha()
        {
            // The source is a GUID-named temp path that does not exist, so the copy fails in both
            // test and execute modes.
            return new CopyFileTasque(Path.Combine(Path.GetTempPath(), "nao-existe-" + System.Guid.NewGuid()), Path.GetTempPath(), true);
        }

        [Fact]
        public void UmaFalhaParaALista()
        {
            TasqueListGenerica lista = new TasqueListGenerica("lista");
            ITasque primeira = new AvisoTasque("a", "aviso a");
            ITasque depois = new AvisoTasque("b", "aviso b");
            lista.AddTasque(primeira);
            lista.AddTasque(Falha());
            lista.AddTasque(depois);

            Assert.Equal(TasqueResultEnum.Falhou, lista.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(TasqueResultEnum.Sucesso, primeira.ExecutionResultInfo.Result);
            // The child after the failure is never run, so its result stays NaoExecutado.
            Assert.Equal(TasqueResultEnum.NaoExecutado, depois.ExecutionResultInfo.Result);
            Assert.Equal(TasqueResultEnum.Falhou, lista.ExecutionResultInfo.Result);
        }

        [Fact]
        public void UmaFalhaIgnoradaDaConcluiuComErrosESegue()
        {
            TasqueListGenerica lista = new TasqueListGenerica("lista");
            ITasque depois = new AvisoTasque("b", "aviso b");
            // The second argument true tolerates this child's failure, which turns the list's
            // result into ConcluiuComErros instead of Falhou.
            lista.AddTasque(Falha(), true);
            lista.AddTasque(depois);

            Assert.Equal(TasqueResultEnum.ConcluiuComErros, lista.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(TasqueResultEnum.Sucesso, depois.ExecutionResultInfo.Result);
        }

        [Fact]
        public void EmTesteToleraTodasAsFalhas()
        {
            TasqueListGenerica lista = new TasqueListGenerica("lista");
            ITasque depois = new AvisoTasque("b", "aviso b");
            lista.AddTasque(Falha());
            lista.AddTasque(Falha());
            lista.AddTasque(depois);

            // In Testar mode two untolerated failures still let the list reach the last child.
            Assert.Equal(TasqueResultEnum.ConcluiuComErros, lista.Executar(null, TasqueExecutionModeEnum.Testar));
            Assert.Equal(TasqueResultEnum.Sucesso, depois.ExecutionResultInfo.Result);
        }

        [Fact]
        public void ListaVaziaETarefaDesligadaNaoExecutam()
        {
            TasqueListGenerica vazia = new TasqueListGenerica("vazia");
            // A list with no children reports NaoExecutado rather than Sucesso.
            Assert.Equal(TasqueResultEnum.NaoExecutado, vazia.Executar(null, TasqueExecutionModeEnum.Executar));

            TasqueListGenerica lista = new TasqueListGenerica("lista");
            ITasque desligada = Falha();
            // With both flags false the child is not run, so its own result and the list's result
            // both stay NaoExecutado.
            lista.AddTasque(desligada, false, false);
            Assert.Equal(TasqueResultEnum.NaoExecutado, lista.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(TasqueResultEnum.NaoExecutado, desligada.ExecutionResultInfo.Result);
        }

        [Fact]
        public void ShowAllErrorsCorreTodosEFalhaNoFim()
        {
            TasqueListGenericaShowAllErrors lista = new TasqueListGenericaShowAllErrors("todos os erros");
            ITasque depois = new AvisoTasque("b", "aviso b");
            lista.AddTasque(Falha());
            lista.AddTasque(depois);

            // Every child runs despite the first failure, but the list still ends as Falhou.
            Assert.Equal(TasqueResultEnum.Falhou, lista.Executar(null, TasqueExecutionModeEnum.Executar));
            Assert.Equal(TasqueResultEnum.Sucesso, depois.ExecutionResultInfo.Result);

            // Uma lista filha que acabou com erros pesa mais do que as falhas toleradas.
            TasqueListGenerica comErros = new TasqueListGenerica("com erros");
            comErros.AddTasque(Falha(), true);
            lista.AddTasque(comErros);
            // The tolerant sub-list ends as ConcluiuComErros. Adding it changes the list's result
            // from Falhou to ConcluiuComErros, even with the untolerated failure still present.
            Assert.Equal(TasqueResultEnum.ConcluiuComErros, lista.Executar(null, TasqueExecutionModeEnum.Executar));
        }

        [Fact]
        public void EventosENivelDosFilhosSobemPelaLista()
        {
            TasqueListGenerica raiz = new TasqueListGenerica("raiz");
            TasqueListGenerica filha = new TasqueListGenerica("filha");
            ITasque neta = new AvisoTasque("neta", "aviso");
            filha.AddTasque(neta);
            raiz.AddTasque(filha);
            System.Collections.Generic.List<string> vistos = new System.Collections.Generic.List<string>();
            // The handler is subscribed only on the root, yet it still receives the grandchild's
            // and the child's events.
            raiz.AfterActionExecute += (s, e) => vistos.Add(e.Tasque.Nivel + ":" + e.Tasque.Descricao);

            raiz.Executar(null, TasqueExecutionModeEnum.Executar);

            // Events arrive innermost first, because a list finishes after its children. Levels
            // count depth from 0 at the root.
            Assert.Equal(new[] { "2:Dar um aviso «neta».", "1:filha", "0:raiz" }, vistos.ToArray());
        }

        [Fact]
        public void RelatorioHtmlTemCadaTasqueEOsErros()
        {
            TasqueListGenerica lista = new TasqueListGenerica("Actualização <teste>");
            lista.AddTasque(new AvisoTasque("a", "aviso a"));
            lista.AddTasque(Falha());
            lista.Executar(null, TasqueExecutionModeEnum.Executar);

            // The report is rendered after execution, so it shows each child's outcome.
            string html = lista.HResultado().ToHtmlDocument("Relatório");

            // The < and > in the list name must come out HTML-escaped.
            Assert.Contains("Actualização &lt;teste&gt;", html);
            Assert.Contains("Dar um aviso «a».", html);
            Assert.Contains("<div class=\"taskblock\">", html);
            Assert.Contains("class=\"text_b text_error cell_nowrap\">", html);
            Assert.Contains("<li>aviso a</li>", html);
        }
    }
}
