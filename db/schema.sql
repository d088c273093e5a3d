-- The database jahamina that src/Procesos uses: tables, views, functions and the seeded categories.

-- crypt() and gen_salt() for the salted password hashes.
create extension if not exists pgcrypto;

create table usersTesis (
    ide serial primary key,
    nombre text not null unique,
    pass text,
    email text unique,
    id_rol int,
    foto text,
    tokenfirebase text,
    timeconexion time,
    dateconexion date,
    tokenv text
);

create table users (
    usuario text primary key,
    pass text,
    timeconexion time,
    dateconexion date,
    tokenv text
);

create table categoria (
    ide serial primary key,
    descrip text not null unique
);

insert into categoria (descrip) values
    ('Tecnologia'), ('Deportes'), ('Musica'), ('Comida'), ('Turismo'), ('Eventos'), ('Otros');

create table publicaciones (
    ide serial primary key,
    titulo text,
    texto text,
    fotourl text,
    cat_id int not null references categoria,
    usr_id int not null references usersTesis,
    ubicacion text,
    fecha date,
    hora time,
    departamento text
);

create table publicaciones_fotos (
    ide serial primary key,
    id_fk int not null references publicaciones,
    fotourl text
);

create table publicaciones_det (
    ide serial primary key,
    id_fk int not null references publicaciones,
    coment text,
    usr_id int references usersTesis,
    fecha date,
    hora time
);

create table publicacion_mg (
    ide serial primary key,
    id_fk int not null references publicaciones,
    usr_id int references usersTesis
);

create table favoritos (
    ide serial primary key,
    id_fk int not null references publicaciones,
    usr_id int references usersTesis
);

create table inbox (
    ide serial primary key,
    id_fk int not null references publicaciones,
    texto text,
    usr_id_inbox int references usersTesis,
    usr_id_send int references usersTesis,
    fecha date,
    hora time,
    leido char(1) not null default 'N'
);

create view categorias as
    select ide, descrip from categoria;

create view public_detalles as
    select d.id_fk, d.coment, u.nombre, u.foto, d.fecha, d.hora
    from publicaciones_det d join usersTesis u on u.ide = d.usr_id
    order by d.ide;

-- A row of the feed, typed as src/Modelo/GET_PUBLICACIONES.cs reads it.
create type publicacion_feed as (titulo text, texto text, categoria text, users text, ubi text, fecha text,
    hora text, foto_usr text, ide int, cont_com int, cont_mg int, color_mg text, color_lb text,
    para_ti text, deslizamiento boolean, departamento text, sms_alerta int, favorito text);

-- The feed as the user p_usr sees it, newest first.
create function public_actual(p_usr int)
returns setof publicacion_feed
language sql stable as $$
    select p.titulo, p.texto, c.descrip, u.nombre, p.ubicacion,
           to_char(p.fecha, 'DD/MM/YYYY'), to_char(p.hora, 'HH24:MI'), u.foto, p.ide,
           (select count(*)::int from publicaciones_det d where d.id_fk = p.ide),
           (select count(*)::int from publicacion_mg m where m.id_fk = p.ide),
           case when mg.mine then 'Red' else 'Gray' end,
           case when mg.mine then 'Red' else 'Black' end,
           case when exists (select 1 from publicacion_mg m join publicaciones q on q.ide = m.id_fk
                             where m.usr_id = p_usr and q.cat_id = p.cat_id) then 'True' else 'False' end,
           (select count(*) from publicaciones_fotos f where f.id_fk = p.ide) > 1,
           p.departamento,
           (select count(*)::int from inbox i where i.usr_id_inbox = p_usr and i.leido = 'N'),
           case when exists (select 1 from favoritos f where f.id_fk = p.ide and f.usr_id = p_usr)
                then 'True' else 'False' end
    from publicaciones p
    join categoria c on c.ide = p.cat_id
    join usersTesis u on u.ide = p.usr_id
    cross join lateral (select exists (select 1 from publicacion_mg m
                                       where m.id_fk = p.ide and m.usr_id = p_usr) as mine) mg
    order by p.ide desc
$$;

create function public_unique(p_ide int, p_usr int)
returns setof publicacion_feed
language sql stable as $$
    select * from public_actual(p_usr) a where a.ide = p_ide
$$;

-- The feed less para_ti, most liked first.
create function tendencias(p_usr int)
returns table (titulo text, texto text, categoria text, users text, ubi text, fecha text, hora text,
               foto_usr text, ide int, cont_com int, cont_mg int, color_mg text, color_lb text,
               deslizamiento boolean, departamento text, sms_alerta int, favorito text)
language sql stable as $$
    select a.titulo, a.texto, a.categoria, a.users, a.ubi, a.fecha, a.hora, a.foto_usr, a.ide,
           a.cont_com, a.cont_mg, a.color_mg, a.color_lb, a.deslizamiento, a.departamento,
           a.sms_alerta, a.favorito
    from public_actual(p_usr) a
    order by a.cont_mg desc, a.ide desc
$$;

create function consulInbox(p_usr int)
returns table (ide int, id_fk int, texto text, nombre text, foto text, fecha date, hora time, leido text)
language sql stable as $$
    select i.ide, i.id_fk, i.texto, u.nombre, u.foto, i.fecha, i.hora, i.leido::text
    from inbox i left join usersTesis u on u.ide = i.usr_id_send
    where i.usr_id_inbox = p_usr
    order by i.ide desc
$$;

create function consultaperfil(p_usr int)
returns table (nombre text, email text, foto text, publicaciones int)
language sql stable as $$
    select u.nombre, u.email, u.foto, (select count(*)::int from publicaciones p where p.usr_id = u.ide)
    from usersTesis u where u.ide = p_usr
$$;

-- After a new publication: an unread inbox row about it for every other user.
create function INSERT_NOTIFICAION()
returns void
language sql as $$
    insert into inbox (id_fk, texto, usr_id_inbox, usr_id_send, fecha, hora, leido)
    select p.ide, ' Ha realizado una nueva publicación.!', u.ide, p.usr_id, current_date, current_time, 'N'
    from (select * from publicaciones order by ide desc limit 1) p
    join usersTesis u on u.ide <> p.usr_id
$$;

-- The push tokens of every user but the author of the newest publication.
create function tokenNewPublic()
returns setof text
language sql stable as $$
    select u.tokenfirebase from usersTesis u
    where coalesce(u.tokenfirebase, '') <> ''
      and u.ide <> (select p.usr_id from publicaciones p order by p.ide desc limit 1)
$$;
