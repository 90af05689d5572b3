using InovarMais.Core;
using System;
using System.Linq;

namespace EstatisticaFaltas.Tests
{
    /// <summary>
    /// Puts the tests' own rows in the three schemas. Ids are made from the ids given, so that the
    /// same class, subject or student given twice is one row.
    /// </summary>
    public static class Bd
    {
        public const int Ano = 2026;

        public static void Exec(BdItem bd, string sql, params object[] values)
        {
            SQL.Q(bd, sql, values.Select((v, i) => SQL.Parameter("p" + i, v)).ToArray());
        }

        /// <summary>
        /// Empties every table and puts back what all the tests share: the session in the school
        /// year Bd.Ano, the names of the 7.º, 8.º and 10.º ano, and the teachers Rui, Sara and Tiago.
        /// </summary>
        public static void Limpar()
        {
            EnsinoBasico.SessionHelper.GetFromSession().AnoLectivo.Inteiro = Ano;
            Exec(BdItem.Common, @"truncate common.m_turma, common.c_disciplina, common.c_matrizcurricular, common.m_ofertacurricular,
common.m_ofertaturno, common.m_matricula, common.m_linhamatricula, common.m_matriculafalta, common.m_ofertaprofessor,
common.p_professorsumario, common.p_professorpresentesumario, dbo.i_identaluno, dbo.d_professor, dbo.d_nomeanoescolar,
tomixiccor.m_turma, tomixiccor.c_disciplina, tomixiccor.c_matrizcurricular, tomixiccor.c_distribuicaocurricular,
tomixiccor.m_ofertacurricular, tomixiccor.m_ofertaturno, tomixiccor.m_matricula, tomixiccor.m_linhamatricula,
tomixiccor.m_linhamatriculafalta, tomixiccor.c_modulocurricular, tomixiccor.m_distribuicaomodulo, tomixiccor.p_professorsumario,
tomixiccor.m_tempotipofalta, tomixiccor.m_professorturno, tomixiccor.m_estatutoalunoprovasrecuperacao,
tomixiccor.m_estatutoalunomedidascorrectivas, tomixiccor.m_estatutoalunosumariorecupera");
            Exec(BdItem.mSqlConnection, "insert into d_nomeanoescolar values (7, '7.º ano'), (8, '8.º ano'), (10, '10.º ano')");
            Exec(BdItem.mSqlConnection, "insert into d_professor values (2, 'Rui'), (3, 'Sara'), (4, 'Tiago')");
        }

        /// <summary>
        /// A recovery of an absence line of the vocational database: a recovery test, or with
        /// medida a corrective measure, with its justified and unjustified counts.
        /// </summary>
        public static void Recupera(int id, int linha, int rj, int ri, bool medida = false)
        {
            var tabela = medida ? "m_estatutoalunomedidascorrectivas" : "m_estatutoalunoprovasrecuperacao";
            Exec(BdItem.TomixICCOR, "insert into " + tabela + " values (@p0, @p1, @p2)", id, rj, ri);
            Exec(BdItem.TomixICCOR, "insert into m_estatutoalunosumariorecupera values (@p0, @p1, @p2)", linha, medida ? 0 : id, medida ? id : 0);
        }


        /// <summary>
        /// The class, subject and student of an absence; returns the enrolment line and the shift.
        /// </summary>
        private static (int linha, int turno) Matricula(BdItem bd, int ano, int turma, string nomeTurma, int disciplina, string nomeDisciplina, int aluno, string nomeAluno)
        {
            var turno = turma * 1000 + disciplina;
            var linha = turno * 1000 + aluno;
            Exec(BdItem.mSqlConnection, "insert into i_identaluno values (@p0, @p1, @p2) on conflict do nothing", aluno, aluno + 100, nomeAluno);
            Exec(bd, "insert into m_turma values (@p0, @p1, @p2, @p3) on conflict do nothing", turma, nomeTurma, ano, Ano);
            Exec(bd, "insert into c_disciplina values (@p0, @p1) on conflict do nothing", disciplina, nomeDisciplina);
            Exec(bd, "insert into c_matrizcurricular values (@p0, @p0) on conflict do nothing", disciplina);
            if (bd == BdItem.Common)
            {
                Exec(bd, "insert into m_ofertacurricular values (@p0, @p1, @p2) on conflict do nothing", turno, turma, disciplina);
            }
            else
            {
                Exec(bd, "insert into c_distribuicaocurricular values (@p0, @p0) on conflict do nothing", disciplina);
                Exec(bd, "insert into m_ofertacurricular values (@p0, @p1, @p2) on conflict do nothing", turno, turma, disciplina);
            }
            Exec(bd, "insert into m_ofertaturno values (@p0, @p0) on conflict do nothing", turno);
            Exec(bd, "insert into m_matricula values (@p0, @p0) on conflict do nothing", aluno);
            Exec(bd, "insert into m_linhamatricula values (@p0, @p1, @p2) on conflict do nothing", linha, turno, aluno);
            return (linha, turno);
        }

        /// <summary>
        /// An absence in the main database; with a teacher, the lesson summary of its shift, date
        /// and start time, with that teacher present.
        /// </summary>
        public static void Falta(int id, int ano, int turma, string nomeTurma, int disciplina, string nomeDisciplina, int aluno, string nomeAluno,
            int tipo, DateTime dia, string inicio = "08:15", string fim = "09:05", int docente = 0)
        {
            var (linha, turno) = Matricula(BdItem.Common, ano, turma, nomeTurma, disciplina, nomeDisciplina, aluno, nomeAluno);
            Exec(BdItem.Common, "insert into m_matriculafalta values (@p0, @p1, @p2, @p3, @p4, @p5)", id, linha, tipo, dia, inicio, fim);
            if (docente == 0) return;
            Exec(BdItem.Common, "insert into p_professorsumario values (@p0, @p1, @p2, @p3) on conflict do nothing", id, turno, dia, inicio);
            Exec(BdItem.Common, "insert into p_professorpresentesumario values (@p0, @p0, @p1)", id, docente);
            Exec(BdItem.Common, "insert into m_ofertaprofessor select @p0, @p1 except select * from m_ofertaprofessor", turno, docente);
        }

        /// <summary>
        /// An absence in the vocational database, given in a module's lesson summary by a teacher.
        /// </summary>
        public static void FaltaProfissional(int id, int ano, int turma, string nomeTurma, int disciplina, string nomeDisciplina, int aluno, string nomeAluno,
            int tipo, DateTime dia, int docente, string modulo = "M1", string inicio = "10:00", string fim = "10:50")
        {
            var (linha, turno) = Matricula(BdItem.TomixICCOR, ano, turma, nomeTurma, disciplina, nomeDisciplina, aluno, nomeAluno);
            Exec(BdItem.TomixICCOR, "insert into c_modulocurricular values (@p0, @p1, @p2)", id, modulo, "Módulo " + modulo);
            Exec(BdItem.TomixICCOR, "insert into m_distribuicaomodulo values (@p0, @p0)", id);
            Exec(BdItem.TomixICCOR, "insert into p_professorsumario values (@p0, @p1, @p0)", id, docente);
            Exec(BdItem.TomixICCOR, "insert into m_linhamatriculafalta values (@p0, @p1, @p2)", id, linha, dia);
            Exec(BdItem.TomixICCOR, "insert into m_tempotipofalta values (@p0, @p1, @p2, @p3, @p0)", id, tipo, inicio, fim);
            Exec(BdItem.TomixICCOR, "insert into m_professorturno select @p0, @p1 except select * from m_professorturno", turno, docente);
        }
    }
}
