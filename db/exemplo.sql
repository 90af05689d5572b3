-- Rows for the example: absences of the last days in the current school year (it starts on
-- 1 September), in the main and the vocational database.
\set ano 'extract(year from current_date - interval ''8 months'')::int'
set search_path = dbo;
insert into d_nomeanoescolar values (7, '7.º ano'), (8, '8.º ano'), (10, '10.º ano');
insert into i_identaluno values (1, 101, 'Ana Sousa'), (2, 102, 'Bruno Reis'), (3, 103, 'Carla Dias');

set search_path = common;
insert into m_turma values (1, 'A', 7, :ano), (2, 'B', 8, :ano);
insert into c_disciplina values (1, 'Matemática'), (2, 'Português');
insert into c_matrizcurricular values (1, 1), (2, 2);
insert into m_ofertacurricular values (11, 1, 1), (12, 1, 2), (21, 2, 1);
insert into m_ofertaturno values (11, 11), (12, 12), (21, 21);
insert into m_matricula values (1, 1), (2, 2);
insert into m_linhamatricula values (111, 11, 1), (121, 12, 1), (212, 21, 2);
insert into m_matriculafalta values
    (1, 111, 1, current_date - 3, '08:15', '09:05'),
    (2, 111, 4, current_date - 2, '08:15', '09:05'),
    (3, 121, 1, current_date - 2, '09:15', '10:05'),
    (4, 212, 3, current_date - 1, '10:15', '11:05');

set search_path = tomixiccor;
insert into m_turma values (5, 'P', 10, :ano);
insert into c_disciplina values (7, 'Matemática'), (8, 'Eletrónica');
insert into c_matrizcurricular values (7, 7), (8, 8);
insert into c_distribuicaocurricular values (7, 7), (8, 8);
insert into m_ofertacurricular values (57, 5, 7), (58, 5, 8);
insert into m_ofertaturno values (57, 57), (58, 58);
insert into m_matricula values (3, 3);
insert into m_linhamatricula values (573, 57, 3), (583, 58, 3);
insert into m_linhamatriculafalta values (1, 573, current_date - 2), (2, 583, current_date - 1);
insert into m_tempotipofalta (fk_linhamatriculafalta, fk_tipofalta, horainicio, horatermo) values
    (1, 1, '14:00', '14:50'), (2, 4, '15:00', '15:50');
