/*
 * Reads absence records for one school year and date range, and turns them into flat lists of Info
 * rows or into ranked chart series. The base methods read the M_MatriculaFalta tables in the
 * Common database. When the application config has TemProfissional set, they also read the
 * M_LinhaMatriculaFalta and M_TempoTipoFalta tables in TomixICCOR, directly or through a
 * ...Profissional twin, and append or merge those results. Year, student and teacher names come
 * from the mSqlConnection database, either by a cross-database join or by a second query keyed on
 * the ids found. Chart methods merge twin series by label, sort by Total and, unless allData is
 * set, keep five.
 */
using EnsinoBasico;
using EstatisticaFaltas.Graficos;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EstatisticaFaltas
{
    /// <summary>
    /// Holds no fields. Each call builds its result from fresh queries, so no call order is needed
    /// and results reflect the data at the time of the call.
    /// </summary>
    public class DataService
    {
        /// <summary>
        /// One absence row as produced by GetDisciplinas and GetDocentes. The SQL aliases its
        /// columns to these property names (for example NomeExtenso Disciplina), so renaming a
        /// property needs the matching alias in every query changed too.
        /// </summary>
        public class Info
        {
            /// <summary>
            /// Values 1 to 6 equal the fk_tipofalta codes that the chart SQL counts in its case
            /// expressions: FI 1, FM 2, FD 3, FJ 4, FP 5, TPC 6. RJ and RI have no count column in
            /// any query. GetDisciplinas sets them on cloned recovery rows, and the chart methods
            /// return an empty result when only these two are chosen.
            /// </summary>
            public enum TipoFalta
            {
                FI = 1,
                FM = 2,
                FD = 3,
                FJ = 4,
                FP = 5,
                TPC = 6,
                /// <summary>
                /// Cast to int this gives 100, and RI gives 101. The chart methods still place
                /// these numbers in their fk_tipofalta IN list.
                /// </summary>
                RJ = 100,
                RI = 101

            }

            /// <summary>
            /// Filled from the student's NumeroProcesso through the cross-database join to
            /// i_identaluno. GetDocentes leaves it unset.
            /// </summary>
            public int Processo { get; set; }
            public string Aluno { get; set; }
            /// <summary>
            /// Only GetDocentes selects a teacher column, so in GetDisciplinas this stays 0 and
            /// Docente stays null.
            /// </summary>
            public int IdDocente { get; set; }
            public string Docente { get; set; }
            /// <summary>
            /// Key into the d_nomeanoescolar lookup. Every value must exist there, because the
            /// Dictionary indexer throws KeyNotFoundException for a missing key.
            /// </summary>
            public int IdAno { get; set; }
            public int IdTurma { get; set; }
            /// <summary>
            /// For vocational rows this is replaced after the query, either by the Common id of the
            /// same discipline name or by the original id plus 10000.
            /// </summary>
            public int IdDisciplina { get; set; }
            public TipoFalta Tipo { get; set; }
            public string Ano { get; set; }
            /// <summary>
            /// Arrives as the bare class designation and is rewritten with the short year name in
            /// front, for example "7 A".
            /// </summary>
            public string Turma { get; set; }
            public string Disciplina { get; set; }
            /// <summary>
            /// Tells which source a row came from: Primario for Common rows, Secundario for
            /// TomixICCOR rows.
            /// </summary>
            public AppItem App { get; set; }
            /// <summary>
            /// Kept as strings, exactly as the query returns them. In the vocational query the
            /// hours come from M_TempoTipoFalta.
            /// </summary>
            public string HoraInicio { get; set; }
            public string HoraFim { get; set; }
            public DateTime DataFalta { get; set; }

            /// <summary>
            /// Only the vocational query in GetDisciplinas selects the module columns. They come
            /// through left outer joins, so rows without a module leave them null.
            /// </summary>
            public string CodigoModulo { get; set; }

            public string DesignacaoModulo { get; set; }
        }

        /// <summary>
        /// Returns one Info per absence, with student, year, class, discipline, type and times.
        /// Common rows come first. Then, with TemProfissional, TomixICCOR rows follow, together
        /// with extra RJ and RI rows cloned from recovery records. An empty period gives an empty
        /// list, never null.
        /// </summary>
        public static List<Info> GetDisciplinas(DateTime st, DateTime fn, int anoL)
        {
            // Distinct removes duplicate rows that the joins can produce. PK_MatriculaFalta is in
            // the select list so that two absences with equal visible columns still stay as two
            // rows. Student number and name come from i_identaluno in the database named by
            // SQL.GetBdName.
            var sql = @"select distinct i.NumeroProcesso Processo, i.nome Aluno, fk_ano IdAno, PK_Disciplina IdDisciplina, 
NomeExtenso Disciplina, FK_TipoFalta Tipo, m_turma.designacao Turma, PK_MatriculaFalta, Pk_Turma IdTurma, HoraInicio, HoraTermo HoraFim, DataFalta 
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_Matricula m on lm.FK_Matricula = PK_Matricula
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
join " + SQL.GetBdName(BdItem.mSqlConnection) + @".dbo.i_identaluno i on m.FK_Aluno = PK_IdentAluno
where anolectivo = @anoL and M_MatriculaFalta.DataFalta between @st and @fn ";


            // Only the date parts of st and fn are passed, so both bounds sit at midnight. A call
            // with 10:30 times filters exactly like one with 00:00.
            var lFaltas = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("st", st.Date), SQL.Parameter("fn", fn.Date)).ToTypedList<Info>();
            // The null guard lets the ForEach and AddRange below run on a list in every case.
            if (lFaltas == null) lFaltas = new List<Info>();

            //busca informacao de novo para tipos de ano tabela d_nomeanoescolar
            var dAnos = SQL.Q(BdItem.mSqlConnection, "select PK_NomeAnoEscolar, isnull(NomeAbreviadoParaTurma, '') NomeAbreviadoParaTurma  from d_nomeanoescolar", SQL.EmptyParam).ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");
            lFaltas.ForEach(x =>
            {
                // Replace removes every " ano" in the short name, so a short name "7 ano" gives
                // Ano "7".
                x.Ano = dAnos[x.IdAno].Replace(" ano", "");

                // The year is read again from dAnos instead of from x.Ano. Both give the same
                // text, so "7 ano" and class "A" become Turma "7 A".
                x.Turma = dAnos[x.IdAno].Replace(" ano", "") + " " + x.Turma;
                x.App = AppItem.Primario;
            });


            // The vocational block only runs when the application config has TemProfissional set.
            // Otherwise the list holds Common rows only.
            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {
                // Follows the Common query, but goes through c_distribuicaocurricular,
                // M_LinhaMatriculaFalta and M_TempoTipoFalta, and takes the hours from
                // M_TempoTipoFalta. The summary and module tables are joined with left outer
                // joins, so absences without them are kept. PK_LinhaMatriculaFalta is selected so
                // the recovery records below can be matched back to their absence.
                var sql2 = @"select distinct i.NumeroProcesso Processo, i.nome Aluno, fk_ano IdAno, PK_Disciplina IdDisciplina, 
NomeExtenso Disciplina, FK_TipoFalta Tipo, m_turma.designacao Turma, PK_LinhaMatriculaFalta, Pk_Turma IdTurma, M_TempoTipoFalta.HoraInicio, 
M_TempoTipoFalta.HoraTermo HoraFim, DataFalta, C_ModuloCurricular.Codigo CodigoModulo, C_ModuloCurricular.designacao DesignacaoModulo
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join c_distribuicaocurricular on fk_distribuicaocurricular = pk_distribuicaocurricular
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_Matricula m on FK_Matricula = PK_Matricula
join M_LinhaMatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
join M_TempoTipoFalta on M_LinhaMatriculaFalta.PK_LinhaMatriculaFalta = M_TempoTipoFalta.FK_LinhaMatriculaFalta
left outer join p_professorsumario on pk_professorsumario = M_TempoTipoFalta.fk_professorsumario
left outer join M_DistribuicaoModulo on pk_distribuicaomodulo = fk_distribuicaomodulo
left outer join c_modulocurricular on pk_modulocurricular = fk_modulocurricular
join " + SQL.GetBdName(BdItem.mSqlConnection) + @".dbo.i_identaluno i on m.FK_Aluno = PK_IdentAluno
where anolectivo = @anoL and DataFalta between @st and @fn ";


                // The DataTable is kept as well as the typed list. It is needed for Distinct on
                // the key column and for SelectToDT when the recovery rows are cloned.
                var dtFaltas2 = SQL.Q(BdItem.TomixICCOR, sql2, SQL.Parameter("anoL", anoL), SQL.Parameter("st", st.Date), SQL.Parameter("fn", fn.Date));
                var lFaltas2 = dtFaltas2.ToTypedList<Info>();
                if (lFaltas2 == null) lFaltas2 = new List<Info>();

                // Distinct fault-line keys feed the IN lists of the two recovery queries.
                var lIdsFalta = dtFaltas2.Distinct("PK_LinhaMatriculaFalta");

                if (lFaltas2.Any())
                {
                    if (lIdsFalta.Any())
                    {
                        // Blocks of at most 2000 ids keep each IN list bounded. For example, 4500
                        // ids run the two recovery queries three times, for 2000, 2000 and 500
                        // ids.
                        foreach (var bloco in GetSplittedList(lIdsFalta, 2000))
                        {
                            var dtProvas = SQL.Q(BdItem.TomixICCOR, @"select min(fk_linhamatriculafalta) fk_linhamatriculafalta, faltasjustificadasrecupera RJ, faltasinjustificadasrecupera RI, PK_EstatutoAlunoProvasRecuperacao 
                                      from M_EstatutoAlunoSumarioRecupera 
                                      join M_EstatutoAlunoProvasRecuperacao on fk_medidarecuperacao = pk_EstatutoAlunoProvasRecuperacao 
                                      where fk_linhamatriculafalta in (" + string.Join(", ", bloco) + @")
                                      group by faltasjustificadasrecupera, faltasinjustificadasrecupera, PK_EstatutoAlunoProvasRecuperacao", SQL.EmptyParam);

                            // Same shape as the query above, but through the corrective-measures
                            // table, so both results share the columns fk_linhamatriculafalta, RJ
                            // and RI.
                            var dtMedidas = SQL.Q(BdItem.TomixICCOR, @"select min(fk_linhamatriculafalta) fk_linhamatriculafalta, faltasjustificadasrecupera RJ, faltasinjustificadasrecupera RI, Pk_EstatutoAlunoMedidasCorrectivas
                                        from M_EstatutoAlunoSumarioRecupera
                                        join M_EstatutoAlunoMedidasCorrectivas on fk_mediacorretiva = pk_EstatutoAlunoMedidasCorrectivas
                                        where fk_linhamatriculafalta in (" + string.Join(", ", bloco) + @")
                                        group by faltasjustificadasrecupera, faltasinjustificadasrecupera, Pk_EstatutoAlunoMedidasCorrectivas", SQL.EmptyParam);

                            // Both tables are walked by the same loop, because only their columns
                            // are read.
                            foreach (var dtRecupera in new[] { dtProvas, dtMedidas })
                            {
                                foreach (DataRow row in dtRecupera.Rows)
                                {
                                    // Finds the vocational absence row with that key and maps it
                                    // to Info, so the copies carry its student, class, discipline
                                    // and date.
                                    var lLinha = dtFaltas2.SelectToDT("PK_LinhaMatriculaFalta = " + row.Try("fk_linhamatriculafalta", 0)).ToTypedList<Info>();
                                    // A recovery row with no matching absence row adds nothing.
                                    if (!lLinha.Any()) continue;

                                    // The counts are taken as given. Zero or a negative value
                                    // means the loops below add no rows.
                                    var ri = row.Try("RI", 0);
                                    var rj = row.Try("RJ", 0);

                                    // Adds one RI row per unjustified recovery. With RI 2 and RJ
                                    // 1, three rows are added: two RI and one RJ, each a DeepClone
                                    // of the first matched row with only Tipo changed.
                                    for (int i = 1; i <= ri; i++)
                                    {
                                        var clone = lLinha.First().DeepClone();
                                        clone.Tipo = Info.TipoFalta.RI;
                                        // The copies go into lFaltas2 before the discipline and
                                        // year pass below, so they also get the mapped
                                        // IdDisciplina, Ano, Turma and App.
                                        lFaltas2.Add(clone);
                                    }

                                    for (int i = 1; i <= rj; i++)
                                    {
                                        var clone = lLinha.First().DeepClone();
                                        clone.Tipo = Info.TipoFalta.RJ;
                                        lFaltas2.Add(clone);
                                    }
                                }
                            }
                        }
                    }

                    // Looks up Common ids for the vocational discipline names. A null name becomes
                    // '' and single quotes are doubled inside the literal, so "D'Arte" is sent as
                    // 'D''Arte'. Distinct sends each name once. The list is not empty, because
                    // lFaltas2.Any() held.
                    var dt = SQL.Q(BdItem.Common, "select pk_disciplina, nomeextenso from c_disciplina where nomeextenso in (" + string.Join(", ", lFaltas2.Select(x => "'" + (x.Disciplina ?? "").Replace("'", "''") + "'").Distinct()) + ")", SQL.EmptyParam);
                    var disc = new Dictionary<string, int>();

                    foreach (DataRow row in dt.Rows)
                    {
                        var nome = row.Try("nomeextenso");
                        var id = row.Try("pk_disciplina", 0);
                        // When Common has several rows with the same name, the first id read is
                        // kept, so each name maps to exactly one id.
                        if (!disc.ContainsKey(nome)) disc[nome] = id;
                    }

                    lFaltas2.ForEach(x =>
                    {
                        // Try is given IdDisciplina + 10000 as its fallback. A vocational id 37
                        // with no name match in Common becomes 10037, so it is kept apart from
                        // Common ids below 10000.
                        x.IdDisciplina = disc.Try(x.Disciplina, x.IdDisciplina + 10000);
                        x.Ano = dAnos[x.IdAno].Replace(" ano", "");
                        x.Turma = dAnos[x.IdAno].Replace(" ano", "") + " " + x.Turma;
                        // Marks these rows as coming from TomixICCOR, so callers can tell them
                        // from the Primario rows already in the list.
                        x.App = AppItem.Secundario;
                    });

                    // The vocational rows, clones included, follow all Common rows in the returned
                    // list.
                    lFaltas.AddRange(lFaltas2);
                }
            }


            return lFaltas;
        }

        /// <summary>
        /// Returns one Info per absence with the teacher it is credited to, plus year, class,
        /// discipline and type, but no student. Common rows come first. With TemProfissional set,
        /// TomixICCOR rows follow, with discipline ids mapped the same way as in GetDisciplinas.
        /// </summary>
        public static List<Info> GetDocentes(DateTime st, DateTime fn, int anoL)
        {

            // Matches each absence to the summary of the same shift, date and start hour. The
            // derived table PA takes the lowest present-teacher key per summary, so each summary
            // credits one teacher. Absences with no matching summary or no present teacher drop
            // out through the inner joins.
            var sql = @"
select fk_ano IdAno, PK_Disciplina IdDisciplina, NomeExtenso Disciplina, FK_TipoFalta Tipo, m_turma.designacao Turma, PK_MatriculaFalta, Pk_Turma IdTurma,
D.PK_Professor IdDocente, D.Nome Docente
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno ot on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta F on PK_LinhaMatricula = fk_linhamatricula
join P_professorsumario S on PK_OfertaTurno = S.FK_OfertaTurno and F.DataFalta = S.DataSumario and F.HoraInicio = S.HoraInicio
left join (
select min(Pk_ProfessorPresenteSumario) Pk, FK_ProfessorSumario
from P_ProfessorPresenteSumario P
group by FK_ProfessorSumario) PA on S.PK_ProfessorSumario = PA.FK_ProfessorSumario
join P_ProfessorPresenteSumario P on P.PK_ProfessorPresenteSumario = PA.Pk
join " + SQL.GetBdName(BdItem.mSqlConnection) + @".dbo.D_Professor D on P.FK_Professor = PK_Professor
where anolectivo = @anoL and F.DataFalta between @st and @fn ";


            // Only the date parts of st and fn are passed. A missing result is replaced by an
            // empty list on the next line.
            var lFaltas = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("st", st.Date), SQL.Parameter("fn", fn.Date)).ToTypedList<Info>();
            if (lFaltas == null) lFaltas = new List<Info>();

            // As in GetDisciplinas, isnull keeps every year name a string for the Replace and
            // concatenation below.
            var dAnos = SQL.Q(BdItem.mSqlConnection, "select PK_NomeAnoEscolar, isnull(NomeAbreviadoParaTurma, '') NomeAbreviadoParaTurma from d_nomeanoescolar", SQL.EmptyParam).ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");
            lFaltas.ForEach(x =>
            {
                // Gives the same year and class labels as GetDisciplinas, for example "7 A" from
                // "7 ano" and "A".
                x.Ano = dAnos[x.IdAno].Replace(" ano", "");

                x.Turma = dAnos[x.IdAno].Replace(" ano", "") + " " + x.Turma;
                x.App = AppItem.Primario;
            });


            // The vocational teachers are only added when the application config has
            // TemProfissional set.
            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {
                // In TomixICCOR the teacher comes straight from the summary linked to the
                // M_TempoTipoFalta record, with no matching by date and hour. distinct drops
                // duplicates from the joins, and pk_linhamatriculafalta keeps separate absences
                // apart.
                sql = @"select distinct d.pk_professor IdDocente, d.nome Docente, fk_ano IdAno, PK_Disciplina IdDisciplina, NomeExtenso Disciplina, FK_TipoFalta Tipo, m_turma.designacao Turma, pk_linhamatriculafalta, Pk_Turma IdTurma
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join c_distribuicaocurricular on fk_distribuicaocurricular = pk_distribuicaocurricular
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_LinhaMatriculaFalta f on PK_LinhaMatricula = fk_linhamatricula
join M_TempoTipoFalta t on f.PK_LinhaMatriculaFalta = t.FK_LinhaMatriculaFalta
join P_ProfessorSumario s on t.FK_ProfessorSumario = PK_ProfessorSumario
join " + SQL.GetBdName(BdItem.mSqlConnection) + @".dbo.D_Professor d on s.FK_Professor = PK_Professor
where anolectivo = @anoL and DataFalta between @st and @fn ";

                // Uses the same anoL and date parameters as the Common query, so both halves cover
                // the same period.
                var lFaltas2 = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("st", st.Date), SQL.Parameter("fn", fn.Date)).ToTypedList<Info>();
                if (lFaltas2 == null) lFaltas2 = new List<Info>();

                if (lFaltas2.Any())
                {
                    // The same name-to-id lookup as in GetDisciplinas, but without Distinct, so a
                    // name repeats in the IN list once per row. IN accepts the repeats.
                    var dt = SQL.Q(BdItem.Common, "select pk_disciplina, nomeextenso from c_disciplina where nomeextenso in (" + string.Join(", ", lFaltas2.Select(x => "'" + (x.Disciplina ?? "").Replace("'", "''") + "'")) + ")", SQL.EmptyParam);
                    var disc = new Dictionary<string, int>();

                    foreach (DataRow row in dt.Rows)
                    {
                        var nome = row.Try("nomeextenso");
                        var id = row.Try("pk_disciplina", 0);
                        // Keeps the first id read for each name, so repeated names in Common map
                        // to a single id.
                        if (!disc.ContainsKey(nome)) disc[nome] = id;
                    }

                    lFaltas2.ForEach(x =>
                    {
                        // Unmatched disciplines are again moved up by 10000, so 37 becomes 10037.
                        x.IdDisciplina = disc.Try(x.Disciplina, x.IdDisciplina + 10000);
                        x.Ano = dAnos[x.IdAno].Replace(" ano", "");
                        x.Turma = dAnos[x.IdAno].Replace(" ano", "") + " " + x.Turma;
                        x.App = AppItem.Secundario;
                    });

                    // Vocational rows follow the Common rows, each marked Secundario.
                    lFaltas.AddRange(lFaltas2);
                }
            }

            return lFaltas;
        }

        /// <summary>
        /// Builds a chart series for each combination of the chosen groupings: year, class,
        /// discipline, student and teacher. Each value is the count of the chosen absence types.
        /// Common rows come first. With TemProfissional set, the GetDataSourceGraficoProfissional
        /// series are merged in by label. The merged list is then sorted by Total and, without
        /// allData, cut to five.
        /// </summary>
        public static GraphInfo GetDataSourceGrafico(
            int anoL,
            bool anos,
            bool turmas,
            bool disciplinas,
            bool alunos,
            bool professores,
            List<Info.TipoFalta> tiposFalta,
            bool ordenacaoDesc,
            bool allData, // true para todos, false para os primeiros 5
            DateTime inicio, DateTime fim)
        {
            // The title and type are set before the early return, so even an empty result is a
            // fully formed GraphInfo.
            var resp = new GraphInfo();
            resp.Titulo = "Gráfico parametrizável";
            resp.TipoGrafico = GraphInfo.Tipo.Flexivel;
            resp.Valores = new List<GraphInfo.DataSource>();

            // With no types other than RJ and RI, which have no count column, the SQL sum would be
            // empty and the query invalid, so the method stops here.
            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            // Each group entry goes into both the select list and the group by, so every grouping
            // column is on the result row for the label code below.
            var lGrupoBy = new List<string>();
            var lTabelas = new List<string>();

            if (anos)
            {
                lGrupoBy.Add("FK_Ano");
            }
            // FK_Ano is grouped along with the class, because the class label needs the year name
            // in front of the designation.
            if (turmas)
            {
                lGrupoBy.Add("pk_turma, designacao, FK_Ano");
            }
            // Disciplines need the matrix and discipline tables for NomeExtenso. The other
            // groupings use columns of tables already in the base joins.
            if (disciplinas)
            {
                lGrupoBy.Add("NomeExtenso");
                lTabelas.Add(" join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular join C_Disciplina on FK_Disciplina = PK_Disciplina ");
            }
            if (alunos)
            {
                lGrupoBy.Add("FK_Aluno");
                lTabelas.Add(" join M_Matricula on FK_Matricula = PK_Matricula ");
            }
            // Joining M_OfertaProfessor per shift credits each absence to every teacher linked to
            // that shift. A shift with two teachers counts each absence once for each of them.
            if (professores)
            {
                lGrupoBy.Add("FK_Professor");
                lTabelas.Add(" join M_OfertaProfessor op on PK_OfertaTurno = op.FK_OfertaTurno ");
            }


            // Builds the Todas expression from the chosen types only. count ignores the nulls the
            // case expression gives for other codes, so with FI and FJ chosen and codes 1, 1 and 4
            // in a group, Todas is 2 + 1 = 3.
            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // With the vocational series merged, neither database's list is cut before the merge:
            // the merged list is cut to 5 at the end.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" " + string.Join(", ", lGrupoBy) + @", 
(" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
" + string.Join(Environment.NewLine, lTabelas) + @"
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by " + string.Join(", ", lGrupoBy) + @"
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            // The IN list of chosen codes limits the rows, so the FI to TPC columns of types not
            // chosen are always 0. Those columns are read only for chosen types.
            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, NomeAbreviadoParaTurma  from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            // Student names are fetched only when grouping by student and rows exist. This keeps
            // the IN list from being empty, which SQL Server rejects. With the flag off, the empty
            // dictionary is never read.
            Dictionary<int, string> dAlunos = new Dictionary<int, string>();
            if (alunos && dt.Rows.Count > 0)
            {
                dAlunos = SQL.Q(BdItem.mSqlConnection,
                                    @"select pk_identaluno, Nome from i_identaluno where pk_identaluno in (" + string.Join(", ", dt.Distinct("FK_Aluno").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_identaluno", "Nome");
            }

            // Same rule for teacher names: the id list comes from the fk_professor values found in
            // the grouped rows.
            Dictionary<int, string> dDocentes = new Dictionary<int, string>();
            if (professores && dt.Rows.Count > 0)
            {
                dDocentes = SQL.Q(BdItem.mSqlConnection,
                                      @"select pk_professor, Nome from d_professor where pk_professor in (" + string.Join(", ", dt.Distinct("fk_professor").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_professor", "Nome");
            }
            foreach (DataRow rowIn in dt.Rows)
            {
                // DicValues holds keys only for the chosen types. The merge below adds only those
                // same keys, and both sides were built from the same tiposFalta, so every key it
                // adds to exists.
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);


                // With turmas set, the class label replaces the year label, so choosing both gives
                // "7 A" and not the year twice.
                string seriesAno = "";
                if (anos)
                {
                    var fkAno = rowIn.Try("FK_Ano", 0);
                    seriesAno = dAnos[fkAno];
                }
                if (turmas)
                {
                    var fkAno = rowIn.Try("FK_Ano", 0);
                    var turma = rowIn.Try("designacao");
                    seriesAno = dAnos[fkAno] + " " + turma;
                }

                // The label parts are joined in a fixed order: year or class, discipline, student,
                // teacher. For example "7 A Matemática". The merge relies on both sources building
                // labels the same way.
                var lSeries = new List<string>();
                if (!string.IsNullOrEmpty(seriesAno)) lSeries.Add(seriesAno);

                if (disciplinas)
                {
                    lSeries.Add(rowIn.Try("NomeExtenso"));
                }

                if (alunos)
                {
                    var id = rowIn.Try("FK_Aluno", 0);
                    // The Dictionary indexer throws KeyNotFoundException when an id has no row in
                    // i_identaluno. The same holds for teachers and d_professor below.
                    lSeries.Add(dAlunos[id]);
                }

                if (professores)
                {
                    var id = rowIn.Try("FK_Professor", 0);
                    lSeries.Add(dDocentes[id]);
                }

                // Total comes from Todas, the sum over the chosen types. The sorting and the
                // five-item cut use this value.
                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = string.Join(" ", lSeries),
                    DicValues = lManySeries,
                    Total = total
                });
            }


            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {
                // The twin is always asked for all its rows, because a group outside its own top
                // five could still reach the top five once added to a Common group.
                foreach (var graph in GetDataSourceGraficoProfissional(anoL, anos, turmas, disciplinas, alunos, professores, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // Groups merge only when their labels are equal as strings. A group whose
                    // label exists on one side only is added as a new series.
                    if (exist != null)
                    {
                        // The per-type values and the Total are added, so the final sort and
                        // top-5 cut rank merged groups by both databases' counts.
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }

            // This sort replaces the SQL order, because merging changes totals. LINQ OrderBy is
            // stable, so equal totals keep their earlier order, with Common series ahead of added
            // ones.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            // The five-item cut happens after merging and sorting, so it applies to combined
            // totals.
            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }

        /// <summary>
        /// Builds the same kind of series as GetDataSourceGrafico, but only from TomixICCOR, where
        /// each absence is an M_LinhaMatriculaFalta with M_TempoTipoFalta records. It neither
        /// merges nor sorts again. With no rows it returns the empty GraphInfo before any name
        /// lookup.
        /// </summary>
        public static GraphInfo GetDataSourceGraficoProfissional(
           int anoL,
           bool anos,
           bool turmas,
           bool disciplinas,
           bool alunos,
           bool professores,
           List<Info.TipoFalta> tiposFalta,
           bool ordenacaoDesc,
           bool allData, // true para todos, false para os primeiros 5
           DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = "Gráfico parametrizável";
            resp.TipoGrafico = GraphInfo.Tipo.Flexivel;
            resp.Valores = new List<GraphInfo.DataSource>();

            // Same guard as the base method: without a counted type, the Todas sum and the order
            // by would be empty.
            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lGrupoBy = new List<string>();
            var lTabelas = new List<string>();

            if (anos)
            {
                lGrupoBy.Add("FK_Ano");
            }
            if (turmas)
            {
                // FK_Ano comes along with the class so the label can carry the year name, exactly
                // as in the base method. This lets the labels match when merging.
                lGrupoBy.Add("pk_turma, designacao, FK_Ano");
            }
            if (disciplinas)
            {
                lGrupoBy.Add("NomeExtenso");
                // Disciplines here are reached through C_DistribuicaoCurricular before the matrix,
                // as in the vocational query of GetDisciplinas.
                lTabelas.Add(@" join C_DistribuicaoCurricular on FK_DistribuicaoCurricular = PK_DistribuicaoCurricular join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular  join C_Disciplina on FK_Disciplina = PK_Disciplina ");
            }
            if (alunos)
            {
                lGrupoBy.Add("FK_Aluno");
                lTabelas.Add(" join M_Matricula on FK_Matricula = PK_Matricula ");
            }
            if (professores)
            {
                lGrupoBy.Add("FK_Professor");
                // Teachers come from M_ProfessorTurno per shift, so an absence counts for each
                // teacher linked to its shift.
                lTabelas.Add(" join M_ProfessorTurno op on PK_OfertaTurno = op.FK_OfertaTurno ");
            }


            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // top(5) depends only on allData here. The base method calls this with allData true,
            // so it gets every group.
            var sql = @"select " + (allData ? "" : "top(5)") + @" " + string.Join(", ", lGrupoBy) + @", 
(" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta
" + string.Join(Environment.NewLine, lTabelas) + @"
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by " + string.Join(", ", lGrupoBy) + @"
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            // The counts come from the joined M_TempoTipoFalta rows. An absence with two time
            // records therefore counts twice in its group.
            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));
            // Returning here keeps the student and teacher IN lists below from being empty.
            if (dt.Rows.Count == 0) return resp;

            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, NomeAbreviadoParaTurma  from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            Dictionary<int, string> dAlunos = new Dictionary<int, string>();
            // No row check is needed here, because the early return above ensures dt has rows.
            if (alunos)
            {
                dAlunos = SQL.Q(BdItem.mSqlConnection,
                                    @"select pk_identaluno, Nome from i_identaluno where pk_identaluno in (" + string.Join(", ", dt.Distinct("FK_Aluno").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_identaluno", "Nome");
            }

            Dictionary<int, string> dDocentes = new Dictionary<int, string>();
            if (professores)
            {
                dDocentes = SQL.Q(BdItem.mSqlConnection,
                                      @"select pk_professor, Nome from d_professor where pk_professor in (" + string.Join(", ", dt.Distinct("fk_professor").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_professor", "Nome");
            }


            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);

                var total = rowIn.Try("Todas", 0);

                string seriesAno = "";
                if (anos)
                {
                    var fkAno = rowIn.Try("FK_Ano", 0);
                    // The year name is read from dAnos without isnull in the query, so the label
                    // is whatever ToDictionary stores for that year.
                    seriesAno = dAnos[fkAno];
                }
                if (turmas)
                {
                    var fkAno = rowIn.Try("FK_Ano", 0);
                    var turma = rowIn.Try("designacao");
                    seriesAno = dAnos[fkAno] + " " + turma;
                }

                var lSeries = new List<string>();
                if (!string.IsNullOrEmpty(seriesAno)) lSeries.Add(seriesAno);

                if (disciplinas)
                {
                    lSeries.Add(rowIn.Try("NomeExtenso"));
                }

                if (alunos)
                {
                    var id = rowIn.Try("FK_Aluno", 0);
                    lSeries.Add(dAlunos[id]);
                }

                if (professores)
                {
                    var id = rowIn.Try("FK_Professor", 0);
                    lSeries.Add(dDocentes[id]);
                }

                // Labels are built exactly as in the base method, so equal groups produce equal
                // SerieName values for the merge.
                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = string.Join(" ", lSeries),
                    DicValues = lManySeries,
                    Total = total
                });
            }

            return resp;
        }



        /// <summary>
        /// Ranks school years by the chosen absence types. It counts Common rows, merges the
        /// GetAnoComMaisFaltasProfissional rows by year name with TemProfissional set, sorts by
        /// Total and keeps five unless allData is set.
        /// </summary>
        public static GraphInfo GetAnoComMaisFaltas(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            // ordenacaoDesc picks both the title and the sort direction.
            resp.Titulo = ordenacaoDesc ? "Anos com mais faltas" : "Anos com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.AnosComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            // Only RJ or RI chosen would leave the Todas sum empty, so an empty result is
            // returned.
            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            // Each chosen type adds one count term to Todas. Choosing FI and FM gives Todas =
            // count of code 1 + count of code 2.
            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // top(5) is dropped when TemProfissional is set, so years outside Common's own top
            // five can still rise after merging.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" FK_Ano, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by FK_Ano
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            // The date parts of inicio and fim bound datafalta, both ends included by between.
            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, NomeAbreviadoParaTurma  from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);
                var fkAno = rowIn.Try("FK_Ano", 0);


                // The series label is the year name itself. A year whose name is missing from
                // d_nomeanoescolar makes the indexer throw.
                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dAnos[fkAno],
                    DicValues = lManySeries,
                    Total = total
                });
            }


            // The twin runs with allData true, so every vocational year reaches the merge.
            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {
                foreach (var graph in GetAnoComMaisFaltasProfissional(anoL, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // Years with the same name in both sources add their counts. For example, 12
                    // and 5 give Total 17.
                    if (exist != null)
                    {
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }

            // The final order depends on merged totals. Ties keep the earlier order, because
            // OrderBy is stable.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            // Cut to five only after merging, so the cut sees combined totals.
            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }

        /// <summary>
        /// Counts absences per school year in TomixICCOR for the chosen types. Each joined
        /// M_TempoTipoFalta record counts once. Returns the empty GraphInfo when nothing is found.
        /// </summary>
        public static GraphInfo GetAnoComMaisFaltasProfissional(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Anos com mais faltas" : "Anos com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.AnosComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // top(5) follows allData only, and the base method passes true.
            var sql = @"select " + (allData ? "" : "top(5)") + @" FK_Ano, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta
where anolectivo = @anoL and datafalta between @inicio  and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by FK_Ano
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));
            // No rows means no year lookup is needed, so the empty result returns at once.
            if (dt.Rows.Count == 0) return resp;

            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, NomeAbreviadoParaTurma  from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);
                var fkAno = rowIn.Try("FK_Ano", 0);


                // The label is the year name, the same key the base method uses when merging.
                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dAnos[fkAno],
                    DicValues = lManySeries,
                    Total = total
                });
            }

            return resp;
        }


        /// <summary>
        /// Ranks classes by the chosen absence types, labelled "year name + designation". It merges
        /// the GetTurmasComMaisFaltasProfissional rows by label with TemProfissional set, then
        /// sorts and cuts to five unless allData is set.
        /// </summary>
        public static GraphInfo GetTurmasComMaisFaltas(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Turmas com mais faltas" : "Turmas com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.TurmasComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // Groups by class key, designation and year, so two classes with the same designation
            // in different years stay apart. top(5) is skipped when vocational rows will be
            // merged.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" pk_turma, designacao, FK_Ano, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by pk_turma, designacao, fk_ano
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            // isnull turns a missing short year name into an empty string, so the label is then "
            // A" and not a failure on null.
            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, isnull(NomeAbreviadoParaTurma, '') NomeAbreviadoParaTurma from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);
                var fkAno = rowIn.Try("FK_Ano", 0);
                var nome = rowIn.Try("designacao");

                // Label example: short name "7 ano" with designation "A" gives "7 ano A". Replace
                // is not applied here, unlike in GetDisciplinas.
                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dAnos[fkAno] + " " + nome,
                    DicValues = lManySeries,
                    Total = total
                });
            }


            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {

                // The vocational classes come back in full, because allData is passed as true.
                foreach (var graph in GetTurmasComMaisFaltasProfissional(anoL, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // Classes merge only when their labels are equal. Two classes with the same
                    // year name and designation in the two sources become one series.
                    if (exist != null)
                    {
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }

            // Sorting happens after the merge, on Total, which already holds the summed counts.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }

        /// <summary>
        /// Counts absences per class in TomixICCOR, grouped and labelled exactly as in
        /// GetTurmasComMaisFaltas so the labels match when merging. There is no early return: an
        /// empty table simply adds no series.
        /// </summary>
        public static GraphInfo GetTurmasComMaisFaltasProfissional(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Turmas com mais faltas" : "Turmas com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.TurmasComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // The joins reach absences through M_LinhaMatriculaFalta and M_TempoTipoFalta, so each
            // time record counts once.
            var sql = @"select " + (allData ? "" : "top(5)") + @" pk_turma, designacao, FK_Ano, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by pk_turma, designacao, fk_ano
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            // Year names are fetched even when dt is empty, because there is no early return. It
            // costs one query and changes no result.
            var dAnos = SQL.Q(BdItem.mSqlConnection,
                            @"select PK_NomeAnoEscolar, isnull(NomeAbreviadoParaTurma, '') NomeAbreviadoParaTurma from d_nomeanoescolar"
                        , SQL.EmptyParam)
                .ToDictionary("PK_NomeAnoEscolar", "NomeAbreviadoParaTurma");

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);
                var fkAno = rowIn.Try("FK_Ano", 0);
                var nome = rowIn.Try("designacao");

                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dAnos[fkAno] + " " + nome,
                    DicValues = lManySeries,
                    Total = total
                });
            }

            return resp;
        }



        /// <summary>
        /// Ranks disciplines by the chosen absence types, grouped and labelled by NomeExtenso. With
        /// TemProfissional set, vocational disciplines of the same name are merged into the same
        /// series. Sorting by Total and the five-item cut happen after the merge.
        /// </summary>
        public static GraphInfo GetDisciplinasComMaisFaltas(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Disciplinas com mais faltas" : "Disciplinas com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.DisciplinasComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // Grouping by the full name, not by id, means that two Common disciplines with equal
            // names form one group. It also makes names the merge key with TomixICCOR.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" NomeExtenso, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by NomeExtenso
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            // The discipline name is on each row, so no second name query follows.
            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);


                var total = rowIn.Try("Todas", 0);


                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = rowIn.Try("NomeExtenso"),
                    DicValues = lManySeries,
                    Total = total
                });
            }


            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {
                // All vocational disciplines are fetched, because allData is true here.
                foreach (var graph in GetDisciplinasComMaisFaltasProfissional(anoL, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // A name found in both sources sums each chosen type and the Total.
                    if (exist != null)
                    {
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }

            // The sort is by merged Total. The SQL ordering only mattered for the top(5) used
            // without TemProfissional.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }


        /// <summary>
        /// Counts absences per discipline name in TomixICCOR, reaching the discipline through
        /// C_DistribuicaoCurricular. Returns early when empty.
        /// </summary>
        public static GraphInfo GetDisciplinasComMaisFaltasProfissional(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Disciplinas com mais faltas" : "Disciplinas com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.DisciplinasComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // Group and label are both NomeExtenso, matching the base method's merge key.
            var sql = @"select " + (allData ? "" : "top(5)") + @" NomeExtenso, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join C_DistribuicaoCurricular on FK_DistribuicaoCurricular = PK_DistribuicaoCurricular  
join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular
join C_Disciplina on FK_Disciplina = PK_Disciplina
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by NomeExtenso
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));
            // An empty table returns the already-titled empty GraphInfo.
            if (dt.Rows.Count == 0) return resp;

            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);

                var total = rowIn.Try("Todas", 0);

                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = rowIn.Try("NomeExtenso"),
                    DicValues = lManySeries,
                    Total = total
                });
            }

            return resp;
        }



        /// <summary>
        /// Ranks students by the chosen absence types, labelled by name from i_identaluno. With
        /// TemProfissional set it merges the GetAlunosComMaisFaltasProfissional rows by name, then
        /// sorts and cuts to five unless allData is set.
        /// </summary>
        public static GraphInfo GetAlunosComMaisFaltas(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Alunos com mais faltas" : "Alunos com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.AlunosComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;


            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // FK_Aluno sits on M_Matricula, hence the extra join to reach it from the enrolment
            // line.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" FK_Aluno, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
join M_Matricula on FK_Matricula = PK_Matricula
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by FK_Aluno
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));


            // Names are looked up only when rows exist, which keeps the IN list from being empty.
            if (dt.Rows.Count > 0)
            {
                // Distinct ids are joined as comma-separated numbers for the IN list.
                var lIds = string.Join(", ", dt.Distinct("FK_Aluno").Select(x => x.ToString()));
                var dicNome = SQL.Q(BdItem.mSqlConnection, @"select pk_identaluno, Nome from i_identaluno where pk_identaluno in (" + lIds + ")", SQL.EmptyParam)
                    .ToDictionary("pk_identaluno", "Nome");


                foreach (DataRow rowIn in dt.Rows)
                {
                    var lManySeries = new Dictionary<string, double>();
                    if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.RJ)) lManySeries["RJ"] = rowIn.Try("RJ", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.RI)) lManySeries["RI"] = rowIn.Try("RI", 0);

                    var total = rowIn.Try("Todas", 0);
                    var fkAluno = rowIn.Try("FK_Aluno", 0);

                    resp.Valores.Add(new GraphInfo.DataSource()
                    {
                        SerieName = dicNome[fkAluno],
                        DicValues = lManySeries,
                        Total = total
                    });
                }
            }

            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {

                // Every vocational student row is fetched with allData true, so the merged totals
                // are complete before the cut.
                foreach (var graph in GetAlunosComMaisFaltasProfissional(anoL, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // When the names match, the chosen type counts and the Total are added
                    // together.
                    if (exist != null)
                    {
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }

            // Sorted by merged Total; ties keep Common-first order.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }



        /// <summary>
        /// Counts absences per student in TomixICCOR and names each student from i_identaluno. Each
        /// M_TempoTipoFalta record counts once. Returns early when nothing is found.
        /// </summary>
        public static GraphInfo GetAlunosComMaisFaltasProfissional(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Alunos com mais faltas" : "Alunos com menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.AlunosComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;


            var lColunas = new List<string>();

            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // Same columns as the base method, but reached through M_LinhaMatriculaFalta and
            // M_TempoTipoFalta before joining M_Matricula for FK_Aluno.
            var sql = @"select " + (allData ? "" : "top(5)") + @" FK_Aluno, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno

join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta

join M_Matricula on FK_Matricula = PK_Matricula
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by FK_Aluno
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));
            // Stops before the name query when there are no rows, since the IN list would be
            // empty.
            if (dt.Rows.Count == 0) return resp;


            // One query fetches all names at once, keyed by pk_identaluno, for the labels below.
            var dicNome = SQL.Q(BdItem.mSqlConnection, @"select pk_identaluno, Nome from i_identaluno where pk_identaluno in (" + string.Join(", ", dt.Distinct("FK_Aluno").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_identaluno", "Nome");


            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);

                var total = rowIn.Try("Todas", 0);
                var fkAluno = rowIn.Try("FK_Aluno", 0);

                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dicNome[fkAluno],
                    DicValues = lManySeries,
                    Total = total
                });
            }


            return resp;
        }

        /// <summary>
        /// Ranks teachers by the chosen absence types in shifts linked to them through
        /// M_OfertaProfessor. With TemProfissional set it merges vocational teachers by name, then
        /// sorts by Total and cuts to five unless allData is set.
        /// </summary>
        public static GraphInfo GetProfessoresComMaisFaltas(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            // ordenacaoDesc sets both the title wording and the sort direction.
            resp.Titulo = ordenacaoDesc ? "Professores que marcam mais faltas" : "Professores que marcam menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.ProfessoresComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();
            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // Grouping by fk_professor after the M_OfertaProfessor join counts each absence once
            // for every teacher linked to the shift.
            var sql = @"select " + (allData || ApplicationHelper.GetFromApplication().Config.TemProfissional ? "" : "top(5)") + @" fk_professor, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno
join M_MatriculaFalta on PK_LinhaMatricula = fk_linhamatricula
join M_OfertaProfessor op on PK_OfertaTurno = op.FK_OfertaTurno
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by fk_professor
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.Common, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));

            // Teacher names are looked up only when rows exist, which keeps the IN list from being
            // empty.
            if (dt.Rows.Count > 0)
            {
                var lIds = string.Join(", ", dt.Distinct("fk_professor").Select(x => x.ToString()));
                var dicNome = SQL.Q(BdItem.mSqlConnection, @"select pk_professor, Nome from d_professor where pk_professor in (" + lIds + ")", SQL.EmptyParam)
                    .ToDictionary("pk_professor", "Nome");


                foreach (DataRow rowIn in dt.Rows)
                {
                    var lManySeries = new Dictionary<string, double>();
                    if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                    if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);
                    var total = rowIn.Try("Todas", 0);
                    var id = rowIn.Try("fk_professor", 0);

                    resp.Valores.Add(new GraphInfo.DataSource()
                    {
                        SerieName = dicNome[id],
                        DicValues = lManySeries,
                        Total = total
                    });
                }
            }


            if (ApplicationHelper.GetFromApplication().Config.TemProfissional)
            {

                // The vocational teachers come back in full, because allData is passed as true.
                foreach (var graph in GetProfessoresComMaisFaltasProfissional(anoL, tiposFalta, ordenacaoDesc, true, inicio, fim).Valores)
                {

                    //graph pre existente
                    var exist = resp.Valores.FirstOrDefault(x => x.SerieName == graph.SerieName);
                    // Equal names sum each chosen type and the Total.
                    if (exist != null)
                    {
                        if (tiposFalta.Contains(Info.TipoFalta.FI)) exist.DicValues["FI"] += graph.DicValues["FI"];
                        if (tiposFalta.Contains(Info.TipoFalta.FJ)) exist.DicValues["FJ"] += graph.DicValues["FJ"];
                        if (tiposFalta.Contains(Info.TipoFalta.FP)) exist.DicValues["FP"] += graph.DicValues["FP"];
                        if (tiposFalta.Contains(Info.TipoFalta.FD)) exist.DicValues["FD"] += graph.DicValues["FD"];
                        if (tiposFalta.Contains(Info.TipoFalta.FM)) exist.DicValues["FM"] += graph.DicValues["FM"];
                        if (tiposFalta.Contains(Info.TipoFalta.TPC)) exist.DicValues["TPC"] += graph.DicValues["TPC"];
                        exist.Total += graph.Total;
                    }
                    else //novo
                    {
                        resp.Valores.Add(graph);
                    }
                }
            }


            // Sorted by merged Total; equal totals keep their earlier order.
            if (ordenacaoDesc)
            {
                resp.Valores = resp.Valores.OrderByDescending(x => x.Total).ToList();
            }
            else
            {
                resp.Valores = resp.Valores.OrderBy(x => x.Total).ToList();
            }


            // The five-item cut uses the merged and sorted list.
            if (!allData)
            {
                resp.Valores = resp.Valores.Take(5).ToList();
            }


            return resp;
        }

        /// <summary>
        /// Counts absences per teacher in TomixICCOR. The teacher is taken from the
        /// P_ProfessorSumario row linked to each M_TempoTipoFalta record, not from shift
        /// assignments. Returns early when nothing is found.
        /// </summary>
        public static GraphInfo GetProfessoresComMaisFaltasProfissional(int anoL, List<Info.TipoFalta> tiposFalta, bool ordenacaoDesc, bool allData, DateTime inicio, DateTime fim)
        {
            var resp = new GraphInfo();
            resp.Titulo = ordenacaoDesc ? "Professores que marcam mais faltas" : "Professores que marcam menos faltas";
            resp.TipoGrafico = GraphInfo.Tipo.ProfessoresComMaisFaltas;
            resp.Valores = new List<GraphInfo.DataSource>();

            if (!tiposFalta.Any(x => x != Info.TipoFalta.RJ && x != Info.TipoFalta.RI)) return resp;

            var lColunas = new List<string>();
            if (tiposFalta.Contains(Info.TipoFalta.FI)) lColunas.Add("count(case fk_tipofalta when 1 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FJ)) lColunas.Add("count(case fk_tipofalta when 4 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FP)) lColunas.Add("count(case fk_tipofalta when 5 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FD)) lColunas.Add("count(case fk_tipofalta when 3 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.TPC)) lColunas.Add("count(case fk_tipofalta when 6 then 1 else null end)");
            if (tiposFalta.Contains(Info.TipoFalta.FM)) lColunas.Add("count(case fk_tipofalta when 2 then 1 else null end)");


            // fk_professor here comes from P_ProfessorSumario, so each time record counts once,
            // for the teacher of its summary.
            var sql = @"select " + (allData ? "" : "top(5)") + @" fk_professor, (" + string.Join(" + ", lColunas) + @") Todas,
count(case fk_tipofalta when 1 then 1 else null end) FI,
count(case fk_tipofalta when 2 then 1 else null end) FM,
count(case fk_tipofalta when 3 then 1 else null end) FD,
count(case fk_tipofalta when 4 then 1 else null end) FJ,
count(case fk_tipofalta when 5 then 1 else null end) FP,
count(case fk_tipofalta when 6 then 1 else null end) TPC
from m_turma
join m_ofertacurricular on pk_turma = fk_turma
join M_OfertaTurno on PK_OfertaCurricular = FK_OfertaCurricular
join M_LinhaMatricula lm on PK_OfertaTurno  = lm.FK_OfertaTurno

join M_LinhaMatriculaFalta lmf on lm.PK_LinhaMatricula = lmf.FK_LinhaMatricula
join M_TempoTipoFalta tmp on lmf.PK_LinhaMatriculaFalta = tmp.FK_LinhaMatriculaFalta

join P_ProfessorSumario s on tmp.FK_ProfessorSumario = PK_ProfessorSumario
where anolectivo = @anoL and datafalta between @inicio and @fim and fk_tipofalta in (" + string.Join(",", tiposFalta.Select(x => (int)x).ToList()) + @")
group by fk_professor
order by (" + string.Join(" + ", lColunas) + ") " + (ordenacaoDesc ? "desc" : "asc");

            var dt = SQL.Q(BdItem.TomixICCOR, sql, SQL.Parameter("anoL", anoL), SQL.Parameter("inicio", inicio.Date), SQL.Parameter("fim", fim.Date));
            // No rows means no name query, so the empty result is returned.
            if (dt.Rows.Count == 0) return resp;

            // Names for all teacher ids found, keyed by pk_professor, for the labels below.
            var dicNome = SQL.Q(BdItem.mSqlConnection, @"select pk_professor, Nome from d_professor where pk_professor in (" + string.Join(", ", dt.Distinct("fk_professor").Select(x => x.ToString())) + ")", SQL.EmptyParam)
                    .ToDictionary("pk_professor", "Nome");


            foreach (DataRow rowIn in dt.Rows)
            {
                var lManySeries = new Dictionary<string, double>();
                if (tiposFalta.Contains(Info.TipoFalta.FI)) lManySeries["FI"] = rowIn.Try("FI", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FJ)) lManySeries["FJ"] = rowIn.Try("FJ", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FP)) lManySeries["FP"] = rowIn.Try("FP", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FD)) lManySeries["FD"] = rowIn.Try("FD", 0);
                if (tiposFalta.Contains(Info.TipoFalta.FM)) lManySeries["FM"] = rowIn.Try("FM", 0);
                if (tiposFalta.Contains(Info.TipoFalta.TPC)) lManySeries["TPC"] = rowIn.Try("TPC", 0);
                var total = rowIn.Try("Todas", 0);
                var id = rowIn.Try("fk_professor", 0);

                resp.Valores.Add(new GraphInfo.DataSource()
                {
                    SerieName = dicNome[id],
                    DicValues = lManySeries,
                    Total = total
                });
            }

            return resp;
        }


        /// <summary>
        /// Cuts a sequence into consecutive lists of at most count items, in order. For example,
        /// 4500 items with count 2000 give lists of 2000, 2000 and 500. An empty sequence gives an
        /// empty list of lists. count must be positive for the loop to advance.
        /// </summary>
        public static List<List<T>> GetSplittedList<T>(IEnumerable<T> list, int count = 2000)
        {
            var blocos = new List<List<T>>();
            // The sequence is read once into a list so that GetRange can copy slices by index.
            var listItems = list.ToList();

            // c steps through the start index of each block: 0, 2000, 4000 for 4500 items.
            for (int c = 0; c <= listItems.Count() - 1; c += count)
            {
                // The last block takes only what remains. At c = 4000 with 4500 items, limit is
                // Math.Min(2000, 500) = 500.
                var limit = Math.Min(count, listItems.Count - c);
                blocos.Add(listItems.GetRange(c, limit));
            }

            return blocos;
        }

    }




}
