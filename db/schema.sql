-- The three databases of the school as three schemas of one PostgreSQL database: every table and
-- column that the queries of src/DataService.cs name, in the database whose BdItem runs them.
drop schema if exists common, tomixiccor, dbo cascade;

-- BdItem.mSqlConnection: names of students, teachers and school years.
create schema dbo;
create table dbo.i_identaluno (pk_identaluno int primary key, numeroprocesso int, nome varchar(200));
create table dbo.d_professor (pk_professor int primary key, nome varchar(200));
create table dbo.d_nomeanoescolar (pk_nomeanoescolar int primary key, nomeabreviadoparaturma varchar(50));

-- BdItem.Common: the main database.
create schema common;
create table common.m_turma (pk_turma int primary key, designacao varchar(50), fk_ano int, anolectivo int);
create table common.c_disciplina (pk_disciplina int primary key, nomeextenso varchar(200));
create table common.c_matrizcurricular (pk_matrizcurricular int primary key, fk_disciplina int);
create table common.m_ofertacurricular (pk_ofertacurricular int primary key, fk_turma int, fk_matrizcurricular int);
create table common.m_ofertaturno (pk_ofertaturno int primary key, fk_ofertacurricular int);
create table common.m_matricula (pk_matricula int primary key, fk_aluno int);
create table common.m_linhamatricula (pk_linhamatricula int primary key, fk_ofertaturno int, fk_matricula int);
create table common.m_matriculafalta (pk_matriculafalta int primary key, fk_linhamatricula int, fk_tipofalta int,
    datafalta date, horainicio varchar(5), horatermo varchar(5));
create table common.m_ofertaprofessor (fk_ofertaturno int, fk_professor int);
create table common.p_professorsumario (pk_professorsumario int primary key, fk_ofertaturno int, datasumario date, horainicio varchar(5));
create table common.p_professorpresentesumario (pk_professorpresentesumario int primary key, fk_professorsumario int, fk_professor int);

-- BdItem.TomixICCOR: the vocational database.
create schema tomixiccor;
create table tomixiccor.m_turma (pk_turma int primary key, designacao varchar(50), fk_ano int, anolectivo int);
create table tomixiccor.c_disciplina (pk_disciplina int primary key, nomeextenso varchar(200));
create table tomixiccor.c_matrizcurricular (pk_matrizcurricular int primary key, fk_disciplina int);
create table tomixiccor.c_distribuicaocurricular (pk_distribuicaocurricular int primary key, fk_matrizcurricular int);
create table tomixiccor.m_ofertacurricular (pk_ofertacurricular int primary key, fk_turma int, fk_distribuicaocurricular int);
create table tomixiccor.m_ofertaturno (pk_ofertaturno int primary key, fk_ofertacurricular int);
create table tomixiccor.m_matricula (pk_matricula int primary key, fk_aluno int);
create table tomixiccor.m_linhamatricula (pk_linhamatricula int primary key, fk_ofertaturno int, fk_matricula int);
create table tomixiccor.m_linhamatriculafalta (pk_linhamatriculafalta int primary key, fk_linhamatricula int, datafalta date);
create table tomixiccor.c_modulocurricular (pk_modulocurricular int primary key, codigo varchar(20), designacao varchar(200));
create table tomixiccor.m_distribuicaomodulo (pk_distribuicaomodulo int primary key, fk_modulocurricular int);
create table tomixiccor.p_professorsumario (pk_professorsumario int primary key, fk_professor int, fk_distribuicaomodulo int);
create table tomixiccor.m_tempotipofalta (fk_linhamatriculafalta int, fk_tipofalta int, horainicio varchar(5), horatermo varchar(5),
    fk_professorsumario int);
create table tomixiccor.m_professorturno (fk_ofertaturno int, fk_professor int);
create table tomixiccor.m_estatutoalunoprovasrecuperacao (pk_estatutoalunoprovasrecuperacao int primary key,
    faltasjustificadasrecupera int, faltasinjustificadasrecupera int);
create table tomixiccor.m_estatutoalunomedidascorrectivas (pk_estatutoalunomedidascorrectivas int primary key,
    faltasjustificadasrecupera int, faltasinjustificadasrecupera int);
create table tomixiccor.m_estatutoalunosumariorecupera (fk_linhamatriculafalta int, fk_medidarecuperacao int, fk_mediacorretiva int);
